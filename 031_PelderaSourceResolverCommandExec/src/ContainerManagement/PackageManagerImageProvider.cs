/*
 * Maps each package-manager execution environment to the container image its commands run in. For
 * each recognised environment it returns the image set in IPackageManagerImagesConfiguration when
 * that value is non-empty, and otherwise asks the environment itself for a default image, passing
 * the SourceResolverEcr value from the container configuration. Environments with no branch below,
 * including Default, get an empty string. ContainerCommandExecutor treats an empty or whitespace
 * image as the signal to run a command on the local command line instead of inside a container, so
 * what this method returns decides where each command runs.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution.Container.ContainerManagement
{
    /// <summary>
    /// This class is responsible for providing container images for package manager.
    /// </summary>
    public sealed class PackageManagerImageProvider : IPackageManagerImageProvider
    {
        /// <summary>
        /// Per-environment image overrides; every property in this configuration defaults to an
        /// empty string, which this class reads as "no override".
        /// </summary>
        private readonly IPackageManagerImagesConfiguration _packageManagerImagesConfiguration;
        /// <summary>
        /// Only SourceResolverEcr is read from it here, and it is passed unchanged to every
        /// default-image lookup.
        /// </summary>
        private readonly IContainerConfig _containersConfig;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageManagerImageProvider"/> class.
        /// </summary>
        /// <param name="packageManagerImagesConfiguration">The package manager images configuration.</param>
        /// <param name="containersConfig">The container configuration.</param>
        public PackageManagerImageProvider(IPackageManagerImagesConfiguration packageManagerImagesConfiguration, IContainerConfig containersConfig)
        {
            // Both dependencies are stored as given and read on every call, so nothing is cached
            // between lookups.
            _packageManagerImagesConfiguration = packageManagerImagesConfiguration;
            _containersConfig = containersConfig;
        }

        /// <summary>
        /// Gets the package manager container image.
        /// </summary>
        /// <param name="executionEnvironment">The execution environment.</param>
        /// <returns>Package manager specific image or an empty string as a default.</returns>
        public string GetPackageManagerImage(ExecutionEnvironment executionEnvironment)
        {
            // Npm6 and Npm7 share a single NpmImage override, but the fallback lookup is made on
            // the environment actually passed in, not on a shared one.
            if (executionEnvironment == ExecutionEnvironment.Npm6 || executionEnvironment == ExecutionEnvironment.Npm7)
            {
                // The check is IsNullOrEmpty, so a whitespace-only override counts as set and is
                // returned as is; ContainerCommandExecutor, which tests with IsNullOrWhiteSpace,
                // then runs that environment's commands locally.
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.NpmImage))
                {
                    return _packageManagerImagesConfiguration.NpmImage;
                }

                // Every branch below repeats this two-step pattern: configured override first,
                // then the environment's own default built from the same SourceResolverEcr value.
                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            if (executionEnvironment == ExecutionEnvironment.Composer)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.ComposerImage))
                {
                    return _packageManagerImagesConfiguration.ComposerImage;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            if (executionEnvironment == ExecutionEnvironment.Bower)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.BowerImage))
                {
                    return _packageManagerImagesConfiguration.BowerImage;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            if (executionEnvironment == ExecutionEnvironment.Maven)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.MavenImage))
                {
                    return _packageManagerImagesConfiguration.MavenImage;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            if (executionEnvironment == ExecutionEnvironment.CocoaPods)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.CocoaPodsImage))
                {
                    return _packageManagerImagesConfiguration.CocoaPodsImage;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            if (executionEnvironment == ExecutionEnvironment.Cpan)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.CpanImage))
                {
                    return _packageManagerImagesConfiguration.CpanImage;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            if (executionEnvironment == ExecutionEnvironment.GoModules)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.GoModulesImage))
                {
                    return _packageManagerImagesConfiguration.GoModulesImage;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            // The Docker environment reads ImageResolverImage; the configuration has no property
            // named after Docker.
            if (executionEnvironment == ExecutionEnvironment.Docker)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.ImageResolverImage))
                {
                    return _packageManagerImagesConfiguration.ImageResolverImage;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            if (executionEnvironment == ExecutionEnvironment.Ivy)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.IvyImage))
                {
                    return _packageManagerImagesConfiguration.IvyImage;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            // The two NugetDotnet environments each have their own override, so setting one leaves
            // the other on its default.
            if (executionEnvironment == ExecutionEnvironment.NugetDotnet7)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.NugetDotnet7Image))
                {
                    return _packageManagerImagesConfiguration.NugetDotnet7Image;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            if (executionEnvironment == ExecutionEnvironment.NugetDotnet8)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.NugetDotnet8Image))
                {
                    return _packageManagerImagesConfiguration.NugetDotnet8Image;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            // Gradle 7 is split by JDK into three environments, each reading its own property, so
            // an override for JDK 8 does not apply to JDK 11 or 17.
            if (executionEnvironment == ExecutionEnvironment.Gradle7Jdk8)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.Gradle7Jdk8Image))
                {
                    return _packageManagerImagesConfiguration.Gradle7Jdk8Image;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            if (executionEnvironment == ExecutionEnvironment.Gradle7Jdk11)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.Gradle7Jdk11Image))
                {
                    return _packageManagerImagesConfiguration.Gradle7Jdk11Image;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            if (executionEnvironment == ExecutionEnvironment.Gradle7Jdk17)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.Gradle7Jdk17Image))
                {
                    return _packageManagerImagesConfiguration.Gradle7Jdk17Image;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            if (executionEnvironment == ExecutionEnvironment.Poetry)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.PoetryImage))
                {
                    return _packageManagerImagesConfiguration.PoetryImage;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            if (executionEnvironment == ExecutionEnvironment.Sbt)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.SbtImage))
                {
                    return _packageManagerImagesConfiguration.SbtImage;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            // RubyGems reads RubyImage, whose name does not match the environment's.
            if (executionEnvironment == ExecutionEnvironment.RubyGems)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.RubyImage))
                {
                    return _packageManagerImagesConfiguration.RubyImage;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            if (executionEnvironment == ExecutionEnvironment.Yarn)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.YarnImage))
                {
                    return _packageManagerImagesConfiguration.YarnImage;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            // Python2 reads Pip2Image, and Python3 below reads Pip3Image; the property names
            // follow the installer rather than the environment.
            if (executionEnvironment == ExecutionEnvironment.Python2)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.Pip2Image))
                {
                    return _packageManagerImagesConfiguration.Pip2Image;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            if (executionEnvironment == ExecutionEnvironment.Python3)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.Pip3Image))
                {
                    return _packageManagerImagesConfiguration.Pip3Image;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            // SwiftPm is the last recognised environment; the order of the checks does not matter
            // because each compares against a single distinct value.
            if (executionEnvironment == ExecutionEnvironment.SwiftPm)
            {
                if (!string.IsNullOrEmpty(_packageManagerImagesConfiguration.SwiftPmImage))
                {
                    return _packageManagerImagesConfiguration.SwiftPmImage;
                }

                return executionEnvironment.GetDefaultImage(_containersConfig.SourceResolverEcr);
            }

            // Reached for Default and for any environment without a branch above. A new
            // environment needs both a property in IPackageManagerImagesConfiguration and a branch
            // here; without them it gets an empty string and ContainerCommandExecutor runs its
            // commands locally.
            return string.Empty;
        }
    }
}
