/*
 * Enumeration of execution environments, with one static instance per supported toolchain. Each
 * instance pairs a key taken from a DependencyType with a "name:tag" image reference stored as
 * Value. Subclasses supply memory request, memory limit and CPU request strings. The public
 * getters trim these and fall back to defaults when they are empty. Helpers derive an image URL,
 * container names and the name/tag pair from Value. Keys repeat across instances: the two Npm,
 * three Gradle, two Nuget and two Python instances each share a key, so Key alone does not
 * identify one instance.
 */
using System;
using System.Linq;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Bower;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.CocoaPods;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Composer;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Cpan;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Docker;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.GoModules;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Gradle;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Ivy;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Maven;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Npm;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Nuget;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Poetry;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Python;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.RubyGems;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Sbt;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.SwiftPm;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Yarn;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

public abstract class ExecutionEnvironment : Enumeration
{
    /// <summary>
    /// Default has key "none" and an empty Value. For it, GetDefaultImage returns just baseUrl +
    /// "/", GetImage returns two empty strings, and the resource getters return their defaults.
    /// </summary>
    public static readonly ExecutionEnvironment Default = new DefaultConfiguration("none");
    public static readonly ExecutionEnvironment Npm6 = new Npm6(true);
    public static readonly ExecutionEnvironment Npm7 = new Npm7(true);
    public static readonly ExecutionEnvironment Yarn = new Yarn.Yarn();
    public static readonly ExecutionEnvironment CocoaPods = new CocoaPods.CocoaPods(true);
    public static readonly ExecutionEnvironment Composer = new Composer.Composer();
    public static readonly ExecutionEnvironment Bower = new Bower.Bower();
    public static readonly ExecutionEnvironment Docker = new Docker.Docker();
    public static readonly ExecutionEnvironment GoModules = new GoModules.GoModules(true);
    public static readonly ExecutionEnvironment Gradle7Jdk8 = new Gradle7Jdk8();
    public static readonly ExecutionEnvironment Gradle7Jdk11 = new Gradle7Jdk11(true);
    public static readonly ExecutionEnvironment Gradle7Jdk17 = new Gradle7Jdk17();
    public static readonly ExecutionEnvironment Ivy = new Ivy.Ivy();
    public static readonly ExecutionEnvironment Maven = new Maven.Maven(true);
    public static readonly ExecutionEnvironment NugetDotnet7 = new NugetDotnet7(true);
    public static readonly ExecutionEnvironment NugetDotnet8 = new NugetDotnet8(true);
    public static readonly ExecutionEnvironment Python2 = new Python2();
    public static readonly ExecutionEnvironment Python3 = new Python3(true);
    public static readonly ExecutionEnvironment Poetry = new Poetry.Poetry();
    public static readonly ExecutionEnvironment RubyGems = new RubyGems.RubyGems();
    public static readonly ExecutionEnvironment Sbt = new Sbt.Sbt();
    public static readonly ExecutionEnvironment SwiftPm = new SwiftPm.SwiftPm();
    public static readonly ExecutionEnvironment Cpan = new Cpan.Cpan();

    protected abstract string MemoryRequest { get; }
    protected abstract string MemoryLimit { get; }
    protected abstract string CpuRequest { get; }

    /// <summary>
    /// Only the three-argument constructor sets this flag; instances built through the other two
    /// constructors keep false.
    /// </summary>
    public bool AllocateEnvironment { get; }

    /// <summary>
    /// The raw key is used as given, and the value is empty.
    /// </summary>
    protected ExecutionEnvironment(string key)
        : base(key, string.Empty) { }

    /// <summary>
    /// A subclass call that passes only a type and a value binds to this overload, because it needs
    /// no optional parameter filled in, so AllocateEnvironment stays false.
    /// </summary>
    protected ExecutionEnvironment(DependencyType dependencyType, string value = "")
        : base(dependencyType.ToString(), value) { }

    /// <summary>
    /// Chosen whenever an allocation flag is passed, and the only path that records that flag.
    /// </summary>
    protected ExecutionEnvironment(
        DependencyType dependencyType,
        string value = "",
        bool allocateEnvironment = false
    )
        : base(dependencyType.ToString(), value) => AllocateEnvironment = allocateEnvironment;

    /// <summary>
    /// Joins baseUrl and Value with a slash. For example, base "base" and Value
    /// "cx-maven-cli:8bf6250" give "base/cx-maven-cli:8bf6250".
    /// </summary>
    public string GetDefaultImage(string baseUrl) => baseUrl + "/" + Value;

    /// <summary>
    /// Returns the text before the first colon, e.g. "cx-maven-cli". A Value with no colon is
    /// returned whole, and an empty Value gives an empty name.
    /// </summary>
    public string GetContainerName() => Value.Split(':').FirstOrDefault() ?? Value;

    /// <summary>
    /// Lowercases the key between the prefix and the id. For example, prefix "p-", key "MAVEN" and
    /// id "7" give "p-maven-7".
    /// </summary>
    public string GetContainerName(string prefix, string internalExecutionId) =>
        prefix + Key.ToLower() + "-" + internalExecutionId;

    /// <summary>
    /// The emptiness check runs before Trim, so a whitespace-only value passes the check and comes
    /// back as an empty string instead of the default.
    /// </summary>
    public string GetMemoryRequest() =>
        !string.IsNullOrEmpty(MemoryRequest) ? MemoryRequest.Trim() : "200Mi";

    public string GetMemoryLimit() =>
        !string.IsNullOrEmpty(MemoryLimit) ? MemoryLimit.Trim() : "3Gi";

    public string GetCpuRequest() =>
        !string.IsNullOrEmpty(CpuRequest) ? CpuRequest.Trim() : "200m";

    public (string name, string version) GetImage()
    {
        // Only a Value with exactly one colon yields a pair. For example, "cx-ivy-cli:85b09a3"
        // gives ("cx-ivy-cli", "85b09a3"), while a Value with no colon or with two colons gives
        // two empty strings.
        var image = Value.Split(':');
        return image.Length == 2 ? (image[0], image[1]) : (string.Empty, string.Empty);
    }
}
