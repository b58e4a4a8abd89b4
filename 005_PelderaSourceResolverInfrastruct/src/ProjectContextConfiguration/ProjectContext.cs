/*
 * Holds per-project scan state: the paths, scan arguments and private dependency info fixed at
 * construction, plus a thread-safe keyed store of values created on demand. Every read checks the
 * stored value against the requested type and throws InvalidCastException on a mismatch. Dispose
 * runs at most once; it removes every stored value and disposes those that implement IDisposable.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;

namespace Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;

public sealed class ProjectContext : IProjectContext, IScanContext, IDisposable
{
    private readonly ConcurrentDictionary<string, object> _contextValues = new();
    private int _isDisposedWhenNotZero;

    public ProjectContext(string rootProjectPath, string temporaryFilesPath, IScanArguments scanArguments,
        IPrivateDependencyInfo privateDependencyInfo)
    {
        ProjectPath = rootProjectPath;
        ScanArguments = scanArguments;
        TemporaryFilesPath = temporaryFilesPath;
        PrivateDependencyInfo = privateDependencyInfo;
    }

    public string ProjectPath { get; }
    public string TemporaryFilesPath { get; }
    public IScanArguments ScanArguments { get; }
    public IPrivateDependencyInfo PrivateDependencyInfo { get; }

    public T GetOrAddContextValue<T>(string key, Func<T> valueFactory)
    {
        // Under contention GetOrAdd may run the factory more than once but stores only one result.
        // A key first stored as one type and later read as another throws.
        var contextValue = _contextValues.GetOrAdd(key, _ => valueFactory());
        return TryConvert<T>(key, contextValue);
    }

    public T AddOrUpdateContextValue<T>(string key, Func<T> valueFactory, Func<T, T> updateFactory)
    {
        // The update factory receives the current value converted to T, so a stored value of
        // another type throws inside the update.
        var contextValue =
            _contextValues.AddOrUpdate(key, _ => valueFactory(), (keyParam, current) =>
                updateFactory.Invoke(TryConvert<T>(keyParam, current)));

        return TryConvert<T>(key, contextValue);
    }

    private static T TryConvert<T>(string key, object contextValue)
    {
        // A stored null fails the type test, so it throws InvalidCastException even when T is a
        // reference type.
        if (contextValue is T asT)
        {
            return asT;
        }

        throw new InvalidCastException(
            $"Context value {contextValue} matching the {key} key cannot be converted into {typeof(T)} type");
    }

    /// <summary>
    /// Allows "var (path, args) = context;".
    /// </summary>
    public void Deconstruct(out string projectPath, out IScanArguments scanArguments)
    {
        projectPath = ProjectPath;
        scanArguments = ScanArguments;
    }

    public void Dispose()
    {
        // Only the first call changes the flag from 0 to 1; repeated or concurrent calls return
        // here.
        if (Interlocked.CompareExchange(ref _isDisposedWhenNotZero, 1, 0) != 0)
        {
            return;
        }

        // The key list is copied first so that removing entries does not interfere with the loop;
        // TryRemove lets each value be disposed only once.
        foreach (var key in _contextValues.Keys.ToList())
        {
            if (_contextValues.TryRemove(key, out var value) && value is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }
    }
}
