/*
 * Writes Ivy XML reports by hand, one file per configuration, into a fresh folder and feeds that
 * folder to IvyReportFileParser, which records the dependencies into an
 * IDependencyResolutionService taken from an Autofac container. The tests then read the old-tree
 * result back and check which modules appear, which are direct and what their children are. The
 * string helpers nest: Caller lines go inside Module, and Module blocks go inside Report, so a
 * test reads in the shape of the report. A second test shows that a file in the folder that is not
 * a report makes the parse throw.
 */
using System.IO.Abstractions;
using Autofac;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Autofac.Extensions;
using Peldera.SourceResolver.Ivy.Parser;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Xunit;

namespace Security.Tests.Resolvers.Ivy;

/// <summary>
/// The Ivy report files (`ivy:report xml="true"`, one per configuration) that the Ivy resolver (011)
/// reads back into a tree: callers give the parent links, the project as caller marks a direct
/// dependency, evicted revisions are left out.
/// </summary>
public sealed class IvyReportFileParserTests
{
    /// <summary>
    /// Builds a whole report. The info element's conf names the configuration this file covers, and
    /// the modules text is placed verbatim inside dependencies, so it must already be Module
    /// output.
    /// </summary>
    private static string Report(string conf, string modules) =>
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<?xml-stylesheet type=\"text/xsl\" href=\"ivy-report.xsl\"?>\n" +
        $"<ivy-report version=\"1.0\">\n\t<info organisation=\"org.example\" module=\"app\" revision=\"working@host\" conf=\"{conf}\" confs=\"compile, test\"/>\n" +
        $"\t<dependencies>\n{modules}\t</dependencies>\n</ivy-report>\n";

    /// <summary>
    /// Builds one module with a single revision. The evicted attribute is left off entirely when
    /// null, and when it is given (as "latest-revision" below) the parser drops that revision.
    /// Caller lines go before the artifacts element.
    /// </summary>
    private static string Module(string name, string revision, string callers, string evicted = null) =>
        $"\t\t<module organisation=\"org.demo\" name=\"{name}\">\n" +
        $"\t\t\t<revision name=\"{revision}\" status=\"release\" conf=\"default\" position=\"0\"{(evicted == null ? "" : $" evicted=\"{evicted}\"")}>\n" +
        $"{callers}\t\t\t\t<artifacts><artifact name=\"{name}\" type=\"jar\" ext=\"jar\" status=\"successful\"/></artifacts>\n" +
        "\t\t\t</revision>\n\t\t</module>\n";

    /// <summary>
    /// Only organisation, name and callerrev vary; conf and rev are fixed to the same values for
    /// every caller.
    /// </summary>
    private static string Caller(string organisation, string name, string callerRevision) =>
        $"\t\t\t\t<caller organisation=\"{organisation}\" name=\"{name}\" conf=\"compile\" rev=\"x\" callerrev=\"{callerRevision}\"/>\n";

    /// <summary>
    /// A caller naming the project itself, with the same organisation, module and revision as
    /// Report's info element, which is what marks a module as direct.
    /// </summary>
    private static readonly string ByProject = Caller("org.example", "app", "working@host");

    /// <summary>
    /// The container supplies the logger, the file system and, through the domain registrar, the
    /// resolution service. It is returned so the caller can dispose of it once the service has been
    /// used.
    /// </summary>
    private static (IContainer, IIvyReportFileParser) Parser()
    {
        var builder = new ContainerBuilder();
        builder.RegisterExtendedLoggerModule();
        builder.RegisterModule<PackageManagersDomainRegistrar>();
        builder.RegisterType<FileSystem>().As<IFileSystem>();
        var container = builder.Build();
        return (container, new IvyReportFileParser(container.Resolve<IExtendedLogger>(), container.Resolve<IFileSystem>()));
    }

    [Fact]
    public void ReportsPerConfiguration_GiveOneTree()
    {
        var folder = ProgramRunner.NewFolder();
        // In the compile report libc is called at two revisions. Revision 1.0.0 is evicted, so
        // only 2.0.0 should reach the tree.
        File.WriteAllText(Path.Combine(folder, "org.example-app-compile.xml"), Report("compile",
            Module("liba", "1.0.0", ByProject) +
            Module("libc", "2.0.0", Caller("org.demo", "liba", "1.0.0")) +
            Module("libc", "1.0.0", Caller("org.demo", "liba", "1.0.0"), evicted: "latest-revision")));
        // The test report repeats liba and libc at the same revisions, so they must merge with the
        // compile entries rather than appear twice. Here the project also calls libc.
        File.WriteAllText(Path.Combine(folder, "org.example-app-test.xml"), Report("test",
            Module("liba", "1.0.0", ByProject) +
            Module("libb", "1.1.0", ByProject) +
            Module("libc", "2.0.0", Caller("org.demo", "liba", "1.0.0") + ByProject)));
        var (container, parser) = Parser();
        using var _ = container;
        var service = container.Resolve<IDependencyResolutionService>();

        parser.ResolveReportFile(service, folder);

        var deps = ((DependencyResolutionResultV1)service.EndDependencyResolutionOldTree()).Dependencies
            .ToDictionary(d => $"{d.Id.Name}@{d.Id.Version}");
        Assert.Equal(new[] { "org.demo:liba@1.0.0", "org.demo:libb@1.1.0", "org.demo:libc@2.0.0" }, deps.Keys.OrderBy(k => k));
        Assert.True(deps["org.demo:liba@1.0.0"].IsDirect);
        Assert.True(deps["org.demo:libb@1.1.0"].IsDirect);
        Assert.Equal("org.demo:libc", Assert.Single(deps["org.demo:liba@1.0.0"].Children).Name);
        // Direct is sticky: the test report has the project calling libc too.
        Assert.True(deps["org.demo:libc@2.0.0"].IsDirect);
        Assert.All(deps.Values, d => Assert.Equal(ResolvingModuleType.Ivy, d.ResolvingModuleType));
    }

    [Fact]
    public void AnyOtherFileInTheReportFolder_FailsTheParse()
    {
        var folder = ProgramRunner.NewFolder();
        File.WriteAllText(Path.Combine(folder, "org.example-app-compile.xml"), Report("compile", Module("liba", "1.0.0", ByProject)));
        // A file that is not a report, placed next to a valid one.
        File.WriteAllText(Path.Combine(folder, "ivy-report.css"), "body { }");
        var (container, parser) = Parser();
        using var _ = container;

        // ThrowsAny accepts InvalidOperationException or any subclass, so the exact error type the
        // parser raises is not pinned.
        Assert.ThrowsAny<InvalidOperationException>(() => parser.ResolveReportFile(container.Resolve<IDependencyResolutionService>(), folder));
    }
}
