/*
 * Three read-only dependency lists, set only at initialization: a tree, production-only
 * dependencies and all dependencies.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.Composer.Models;

public sealed class ComposerCommandResults
{
    public IReadOnlyList<ComposerDependency> DependenciesTree { get; init; }
    public IReadOnlyList<ComposerDependency> ProdDependencies { get; init; }
    public IReadOnlyList<ComposerDependency> AllDependencies { get; init; }
}
