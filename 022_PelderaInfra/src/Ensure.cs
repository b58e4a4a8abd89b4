/*
 * Argument guards that throw ArgumentException when a check fails; the debugger steps over them,
 * and their small bodies are marked for inlining.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Peldera.Infra;

[DebuggerStepThrough]
public static class Ensure
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void That(string message, bool condition)
    {
        if (!condition)
        {
            // Only a message is given here, with no parameter name.
            throw new ArgumentException(message);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void NotNull<TValue>(string parameterName, TValue value)
    {
        // When TValue is a non-nullable value type, this check can never throw.
        if (value == null)
        {
            throw new ArgumentException("value cannot be null", parameterName);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void NotNullOrWhitespace(string parameterName, string value)
    {
        // NotNull reports null first, so null and whitespace get different messages; an empty
        // string fails as whitespace.
        Ensure.NotNull(parameterName, value);
        if (value.IsNullOrWhitespace())
        {
            throw new ArgumentException("value cannot be whitespace", parameterName);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void NotNullOrEmpty<TItem>(string parameterName, IReadOnlyCollection<TItem> collection)
    {
        Ensure.NotNull(parameterName, collection);
        // A List or array argument binds to this overload, which reads Count without enumerating.
        if (collection.Count == 0) { throw new ArgumentException("Value cannot be empty", parameterName); }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void NotNullOrEmpty<TItem>(string parameterName, IEnumerable<TItem> collection)
    {
        Ensure.NotNull(parameterName, collection);
        // Any starts enumerating, so a lazy source runs at least partly here and again when the
        // caller iterates it.
        if (!collection.Any()) { throw new ArgumentException("Value cannot be empty", parameterName); }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void DirectoryExists(string directoryPath)
    {
        // Directory.Exists returns false for null, malformed or inaccessible paths, so those throw
        // here as well.
        if (!Directory.Exists(directoryPath))
        {
            throw new ArgumentException("Directory does not exist \"" + directoryPath + "\"");
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void FileExists(string filePath)
    {
        if (!File.Exists(filePath))
        {
            throw new ArgumentException("File does not exist \"" + filePath + "\"");
        }
    }
}
