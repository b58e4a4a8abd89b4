/*
 * Sealed class with only a private constructor, so it can never be instantiated. Its one visible
 * use is as the type argument to GetResourceStream in SbtFallbackService. There it is passed when
 * reading the embedded "Resources.ivy.xml" template and the "Resources.jar-file.jar" placeholder.
 */
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;
using Peldera.SourceResolver.Sbt.Services;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using CollectionsExtensions = Peldera.Infra.EnumerableExtensions;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.Sbt;

public sealed class NamespaceProvider
{
    private NamespaceProvider()
    {
    }
}
