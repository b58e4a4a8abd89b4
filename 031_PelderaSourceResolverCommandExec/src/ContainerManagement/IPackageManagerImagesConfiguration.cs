using Peldera.Infra;

namespace Peldera.SourceResolver.CommandExecution.Container.ContainerManagement
{
    /// <summary>
    /// Representing the package manager images configuration.
    /// </summary>
    public interface IPackageManagerImagesConfiguration
    {
        /// <summary>
        /// Gets the Npm image.
        /// </summary>
        /// <value>
        /// The Npm image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string NpmImage { get; }

        /// <summary>
        /// Gets the Composer image.
        /// </summary>
        /// <value>
        /// The Composer image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string ComposerImage { get; }

        /// <summary>
        /// Gets the Bower image.
        /// </summary>
        /// <value>
        /// The Bower image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string BowerImage { get; }

        /// <summary>
        /// Gets the Maven image.
        /// </summary>
        /// <value>
        /// The Maven image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string MavenImage { get; }

        /// <summary>
        /// Gets the Cocoapods image.
        /// </summary>
        /// <value>
        /// The Cocoapods image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string CocoaPodsImage { get; }

        /// <summary>
        /// Gets the Cpan/Perl image.
        /// </summary>
        /// <value>
        /// The Cpan/Perl image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string CpanImage { get; }

        /// <summary>
        /// Gets the Go image.
        /// </summary>
        /// <value>
        /// The Go image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string GoModulesImage { get; }

        /// <summary>
        /// Gets the image resolver image.
        /// </summary>
        /// <value>
        /// The image resolver image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string ImageResolverImage { get; }

        /// <summary>
        /// Gets the Ivy image.
        /// </summary>
        /// <value>
        /// The Ivy image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string IvyImage { get; }

        /// <summary>
        /// Gets the Gradle7Jdk8 image.
        /// </summary>
        /// <value>
        /// The Gradle7Jdk8 image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string Gradle7Jdk8Image { get; }

        /// <summary>
        /// Gets the Gradle7Jdk11 image.
        /// </summary>
        /// <value>
        /// The Gradle7Jdk11 image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string Gradle7Jdk11Image { get; }

        /// <summary>
        /// Gets the Gradle7Jdk17 image.
        /// </summary>
        /// <value>
        /// The Gradle7Jdk17 image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string Gradle7Jdk17Image { get; }

        /// <summary>
        /// Gets the Poetry image.
        /// </summary>
        /// <value>
        /// The Poetry image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string PoetryImage { get; }

        /// <summary>
        /// Gets the Ruby image.
        /// </summary>
        /// <value>
        /// The Ruby image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string RubyImage { get; }

        /// <summary>
        /// Gets the Sbt image.
        /// </summary>
        /// <value>
        /// The Sbt image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string SbtImage { get; }

        /// <summary>
        /// Gets the Yarn image.
        /// </summary>
        /// <value>
        /// The Yarn image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string YarnImage { get; }

        /// <summary>
        /// Gets the NugetDotnet v7 image.
        /// </summary>
        /// <value>
        /// The NuGet v7 image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string NugetDotnet7Image { get; }

        /// <summary>
        /// Gets the NugetDotnet v8 image.
        /// </summary>
        /// <value>
        /// The NuGet v8 image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string NugetDotnet8Image { get; }

        /// <summary>
        /// Gets the Pip2 image.
        /// </summary>
        /// <value>
        /// The Pip2 version image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string Pip2Image { get; }

        /// <summary>
        /// Gets the Pip3 image.
        /// </summary>
        /// <value>
        /// The Pip3 version image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string Pip3Image { get; }

        /// <summary>
        /// Gets the SwiftPm image.
        /// </summary>
        /// <value>
        /// The Swift package manager v5.x image.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string SwiftPmImage { get; }
    }
}
