/*
 * Exposes the project and temporary paths, plus a keyed value store that is filled lazily through
 * factories and has a separate add-or-update path.
 */
using System;

namespace Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration
{
    public interface IScanContext
    {
        string TemporaryFilesPath { get; }
        string ProjectPath { get; }

        T GetOrAddContextValue<T>(string key, Func<T> valueFactory);

        T AddOrUpdateContextValue<T>(string key, Func<T> valueFactory, Func<T, T> updateFactory);
    }
}
