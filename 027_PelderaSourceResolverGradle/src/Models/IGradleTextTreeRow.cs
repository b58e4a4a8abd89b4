/*
 * Text tree row whose Parse turns raw output into a resolution result of its own rows. It takes a
 * flag for ignoring failed dependencies and optional scope collections for excluded, included, dev
 * and plugin dependencies.
 */
using System.Collections.Generic;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;

namespace Peldera.SourceResolver.Gradle.Models;

public interface IGradleTextTreeRow : ITextTreeRow
{
   DependencyServiceResolutionResult<IGradleTextTreeRow> Parse(string rawOutput, bool ignoreFailedDependencies,
      ICollection<string> excludedScopes = null, ICollection<string> includedScopes = null,
      ICollection<string> devDependenciesScopes = null, ICollection<string> pluginDependenciesScopes = null);
}
