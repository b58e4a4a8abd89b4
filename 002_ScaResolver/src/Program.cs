/*
 * Entry point of a command-line dependency scanner. It turns the arguments and configuration file
 * into one ScaResolverConfiguration, starts logging, builds an Autofac container for the chosen
 * execution mode, and then runs one of three flows: offline resolution, upload of saved results,
 * or an online scan. After the scan it prints summaries, downloads reports and checks policies and
 * thresholds. Steps must run in this order: parse, InitLogger, LogToolInfo, RunLogic, because most
 * methods use the shared static _logger without a null check. Every failure leaves through
 * BypassExitCode, which can turn any failing exit into success.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using CommandLine;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Apm.Extensions;
using Peldera.Logging.Logger;
using Peldera.MicroserviceCommunication.ApiClient;
using Peldera.MicroserviceCommunication.Mvc.Autofac;
using Peldera.SastCorrelationInfra;
using Peldera.SastCorrelationInfra.Interfaces;
using Peldera.SourceResolver;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.ScaResolver;
using Peldera.SourceResolver.TempFolderManagement;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using RestSharp.Extensions;
using ScaAppClient;
using ScaAppClient.Exceptions;
using ScaAppClient.ServiceClients.AccessControl;
using ScaAppClient.ServiceClients.PolicyManagement.DTO;
using ScaAppClient.ServiceClients.ReportExporter;
using ScaAppClient.ServiceClients.RiskReport.DTO;
using ScaResolver.CommandLineArgs.CloudConfiguration;
using ScaResolver.CommandLineArgs.GeneralConfigurations;
using ScaResolver.Configuration;
using ScaResolver.Configuration.Sast;
using ScaResolver.ScanExecutor;
using ScaResolver.ScanExecutor.Sast;
using ScaResolver.Utils;
using ScaResolver.Verbs;
using ImageResolver;

namespace ScaResolver
{
    public static class Program
    {
        #region Data memebrs

        /// <summary>
        /// Null until InitLogger runs, so code that can run before it (the Main catch blocks and
        /// BypassExitCode) uses the null-conditional call.
        /// </summary>
        private static IExtendedLogger _logger;

        #endregion

        public static void Main(string[] args)
        {
            // The builder sits on an empty service provider and is used here only to call UseApm.
            ApplicationBuilder appBuilder = new (new ServiceCollection().BuildServiceProvider());

            appBuilder.UseApm(null, true);

            // The provider's IsConfigurationValid and IsConfigurationSupported flags are read
            // below, so they only mean something after GenerateExecutionOptions has run.
            CliConfigurationProvider configurationProvider = new (new ConfigurationLoader(), new CommandLineArgumentsProcessor());
            // Stays null when GenerateExecutionOptions throws, so the parse-failure catches pass
            // null to BypassExitCode, which then cannot bypass and exits with ParsingError.
            ScaResolverConfiguration scaResolverConfiguration = null;

            // Holds configuration error text for later, because the logger that reports it does
            // not exist yet at this point.
            var configurationYamlException = "";

            try
            {
                scaResolverConfiguration = configurationProvider.GenerateExecutionOptions(args);

                // Errors are collected rather than thrown, so parsing still returns a
                // configuration and the run continues with only a warning.
                if (scaResolverConfiguration.Errors != null)
                {
                    configurationYamlException = scaResolverConfiguration.Errors;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation during parsing exits with ParsingError and prints nothing, unlike
                // the ArgumentException case below.
                BypassExitCode(scaResolverConfiguration, (int)ErrorCodes.ParsingError);

                return;
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine(ex.Message);
                BypassExitCode(scaResolverConfiguration, (int)ErrorCodes.ParsingError);

                return;
            }

            try
            {
                // Must run before the next calls: LogToolInfo, LogInvalidConfigurationYaml and
                // everything in RunLogic call _logger directly.
                InitLogger(scaResolverConfiguration);

                LogToolInfo(args, scaResolverConfiguration);
                LogInvalidConfigurationYaml(configurationProvider.IsConfigurationValid, configurationYamlException);

                if (!configurationProvider.IsConfigurationSupported)
                {
                    _logger.Error("The configuration file provided is not supported. Please update the configuration file to Yaml format. If using the ini format note that it has been deprecated and not supported since 28 February 2023.");
                    // Waits half a second and then exits straight through Environment.Exit, so the
                    // bypass flag has no effect on this exit code.
                    Task.Delay(500).Await();
                    Environment.Exit((int)ErrorCodes.ConfigurationNotSupported);
                }

                // RunLogic catches every exception itself, so the catch below mainly sees failures
                // raised before it starts, such as during logger setup or tool-info logging.
                RunLogic(scaResolverConfiguration).Await();
            }
            catch (Exception ex)
            {
                // Written to the console because the logger may not exist, and the stack trace is
                // logged only at debug level, if at all.
                Console.WriteLine($"An unexpected error occured: {ex.Message}");
                _logger?.Debug(ex.StackTrace);
                BypassExitCode(scaResolverConfiguration, (int)ExitCode.Error);
            }
        }

        /// <summary>
        /// Logs only when the configuration was flagged invalid; the message carries the Errors
        /// text collected during parsing.
        /// </summary>
        private static void LogInvalidConfigurationYaml(bool isValidConfiguration, string yamlExceptionMessage)
        {
            if (isValidConfiguration) return;

            _logger.Warning("The configuration file provided contains errors. " + yamlExceptionMessage);
        }

        /// <summary>
        /// The one place where the process exits on an error. With BypassExitCode set, every
        /// failure code becomes Success after a warning; otherwise the given code is used.
        /// Environment.Exit ends the process, so no caller code after this call runs, even when the
        /// bypass exits with Success.
        /// </summary>
        private static void BypassExitCode(ScaResolverConfiguration config, int exitCode)
        {
            if (config != null && config.BypassExitCode)
            {
                _logger?.Warning("Exit code overriden!");
                Console.WriteLine("\nExit code overriden!");

                Environment.Exit((int)ExitCode.Success);
                return;
            }

            Environment.Exit(exitCode);
        }

        /// <summary>
        /// Builds the container and picks a flow by mode; Offline and Upload have their own flows
        /// and any other mode runs the online scan. C# uses the first catch that matches, so the
        /// specific exceptions and the 403 filter must stay above the ScaAppClientException and
        /// general catches.
        /// </summary>
        private static async Task RunLogic(ScaResolverConfiguration opts)
        {
            try
            {
                // Built inside the try so that registration or build failures also go to the
                // catches below. The mode decides whether the cloud client types are registered at
                // all.
                ILifetimeScope container = CreateContainer(opts, opts.Mode);

                switch (opts.Mode)
                {
                    case ExecutionMode.Offline:
                        await RunOfflineLogic(container, opts);
                        break;
                    case ExecutionMode.Upload:
                        await RunUploadLogic(container, opts);
                        break;
                    default:
                        await RunOnlineLogic(container, opts);
                        break;
                }
            }
            catch (TempFolderCreationException tempEx)
            {
                // A temp folder failure logs through the exception's own LogError and gets its own
                // exit code.
                tempEx.LogError(_logger);
                BypassExitCode(opts, (int)ExitCode.TempFolderCreationFailure);
            }
            catch (UnexpectedAuthenticationResponseException ex)
            {
                // This catch and the next two authentication-related exception types all map to
                // the same AuthenticationFailed exit code and differ only in message wording.
                _logger.Error("Error while trying to authenticate: " + ex.Message);
                _logger.Debug(ex.StackTrace);
                BypassExitCode(opts, (int)ExitCode.AuthenticationFailed);
            }
            catch (AuthenticationFailedException ex)
            {
                _logger.Error("Error while trying to authenticate: " + ex.Message);
                _logger.Debug(ex.StackTrace);
                BypassExitCode(opts, (int)ExitCode.AuthenticationFailed);
            }
            catch (SsoNotSupportedException ex)
            {
                _logger.Error("Error while trying to authenticate " + ex.Message);
                _logger.Debug(ex.StackTrace);
                BypassExitCode(opts, (int)ExitCode.AuthenticationFailed);
            }
            catch (ScanExecutionException ex)
            {
                _logger.Error(ex.Message, ex);
                _logger.Debug(ex.StackTrace);
                // The exception carries its own error code, which becomes the process exit code
                // directly.
                BypassExitCode(opts, (int)ex.ErrorCode);
            }
            // A 403 answer of the cloud reaches here as the REST client's error, alone or as the cause.
            catch (Exception ex) when (ex is ForbiddenException || (ex as MicroserviceRequestException ?? ex.InnerException as MicroserviceRequestException)?.StatusCode == HttpStatusCode.Forbidden)
            {
                // For example, a wrapper whose InnerException is a MicroserviceRequestException
                // with status 403 exits with Forbidden rather than Error, because this filter is
                // tested before the ScaAppClientException catch. A 403 nested two levels deep does
                // not match.
                _logger.Error(ex.Message, ex);
                _logger.Debug(ex.StackTrace);
                BypassExitCode(opts, (int)ExitCode.Forbidden);
            }
            catch (ScaAppClientException ex)
            {
                // Other client errors that are not 403 exit with the generic Error code, with the
                // full exception passed to the logger.
                _logger.Error(ex.Message, ex);
                _logger.Debug(ex.StackTrace);
                BypassExitCode(opts, (int)ExitCode.Error);
            }
            catch (Exception ex)
            {
                // Any other failure is reported as a failed scan with the generic Error code.
                _logger.Error("Scan failed: " + ex.Message);
                _logger.Debug(ex.StackTrace);
                BypassExitCode(opts, (int)ExitCode.Error);
            }
        }

        /// <summary>
        /// Online flow: gathers credentials and scan settings, runs the cloud executor on the scan
        /// path, and hands the result to RunCloudLogic unless cloud analysis was disabled.
        /// </summary>
        private static async Task RunOnlineLogic(IComponentContext container, ScaResolverConfiguration opts)
        {
            // Chooses SSO or username/password credentials before the scan; see
            // CreateAccessControlCredentials.
            AccessControlCredentials accessControlCredentials = CreateAccessControlCredentials(opts);

            var scaExecutor = container.Resolve<CloudScanExecutor>();

            _logger.Info("Starting scan from: " + opts.ScanPath);

            // All arguments, GeneratePrivateDependencyInfo included, are evaluated before the
            // call, so a failing private dependency check stops the run before any scanning. The
            // SAST arguments here carry no SastResultPath.
            ScaAppResult reportResult =
                await scaExecutor.ScanProjectAsync(
                    opts.ProjectName,
                    opts.ScanPath,
                    GenerateScanArguments(opts),
                    accessControlCredentials,
                    opts.ScaAppUrl,
                    opts.SaveEvidencePath,
                    opts.DisableEvidenceCloudAnalysis,
                    opts.NoUploadManifest,
                    new SastScanArguments()
                    {
                        SastUserName = opts.SastUserName,
                        SastPassword = opts.SastPassword,
                        SastServer = opts.SastServer,
                        SastProjectId = opts.SastProjectId,
                        SastProjectName = opts.SastProjectName
                    },
                    CliConfigurationProvider.GetScaResolverVersion(),
                    GeneratePrivateDependencyInfo(opts),
                    opts.ScanTags,
                    opts.BreakOnManifestFailure,
                    opts.ContainersResultPath);

            // A local-only run has no cloud scan: only the hint and the saved paths are printed.
            if (opts.DisableEvidenceCloudAnalysis)
            {
                PrintScanSummary(reportResult, opts);
                return;
            }

            // From here on the process may end with a policy, threshold or error exit code.
            await RunCloudLogic(container, reportResult, opts);
        }

        /// <summary>
        /// Each of the three settings goes through EnvironmentVariableOrValue first. The type is
        /// then passed to PrivateDependencyType.Validate before the info object is built, so
        /// anything Validate throws reaches RunLogic's handlers.
        /// </summary>
        private static PrivateDependencyInfo GeneratePrivateDependencyInfo(IMultiSourceConfiguration opts)
        {
            var name = EnvironmentVariableExtension.EnvironmentVariableOrValue(opts.PrivateDependencyName);
            var version = EnvironmentVariableExtension.EnvironmentVariableOrValue(opts.PrivateDependencyVersion);
            var type = EnvironmentVariableExtension.EnvironmentVariableOrValue(opts.PrivateDependencyType);

            PrivateDependencyType.Validate(type);

            return new PrivateDependencyInfo(name, version, type);
        }

        /// <summary>
        /// Offline flow: no credentials and no cloud client, using the OfflineScanExecutor that
        /// CreateContainer registers only in this mode. ResolverResultPath is where results are
        /// written.
        /// </summary>
        private static async Task RunOfflineLogic(IComponentContext container, ScaResolverConfiguration opts)
        {
            var scaExecutor = container.Resolve<OfflineScanExecutor>();

            _logger.Info("Starting scan from: " + opts.ScanPath);

            var reportResult = await scaExecutor.ScanProject(
                opts.ScanPath,
                opts.ResolverResultPath,
                opts.BreakOnManifestFailure,
                GenerateScanArguments(opts),
                new SastScanArguments()
                {
                    SastServer = opts.SastServer,
                    SastUserName = opts.SastUserName,
                    SastPassword = opts.SastPassword,
                    SastProjectId = opts.SastProjectId,
                    SastProjectName = opts.SastProjectName,
                    SastResultPath = opts.SastResultPath
                },
                GeneratePrivateDependencyInfo(opts),
                opts.ContainersResultPath);

            _logger.Info($"Scan Id: {reportResult.ScanId}");
            // A status other than Done ends the process through BypassExitCode, even when bypass
            // is on (it exits with Success), so the summary below is only printed for completed
            // scans.
            if (reportResult.ScanStatusCode != ScanStatusCode.Done)
            {
                _logger.Info($"Scan was not successful with status: {reportResult.ScanStatusCode}");
                BypassExitCode(opts, (int)ExitCode.Error);
            }

            // The summary block appears only when the result has a RiskReportSummary; the
            // saved-path hints print either way.
            PrintScanSummary(reportResult, opts);
            PrintReportLink(reportResult);

            // Paths that are blank or only whitespace count as not set, so no saved-file message
            // is printed.
            if (!string.IsNullOrWhiteSpace(opts.ResolverResultPath))
            {
                Console.WriteLine($"Resolved packages information was saved in the {opts.ResolverResultPath} file.");
            }

            if (!string.IsNullOrWhiteSpace(opts.ContainersResultPath))
            {
                Console.WriteLine($"Resolved container packages information was saved in to {opts.ContainersResultPath}.");
            }
        }

        /// <summary>
        /// Upload flow: instead of scanning a folder it sends an earlier resolver result file
        /// (ResolverResultPath is the input here, which is why it is logged as the scan source)
        /// together with ManifestsPath. The cloud result is then handled like an online scan.
        /// </summary>
        private static async Task RunUploadLogic(IComponentContext container, ScaResolverConfiguration opts)
        {
            AccessControlCredentials accessControlCredentials = CreateAccessControlCredentials(opts);

            var scaExecutor = container.Resolve<CloudScanExecutor>();

            _logger.Info("Starting scan from: " + opts.ResolverResultPath);

            ScaAppResult reportResult =
                await scaExecutor.UploadScanFromFileAsync(
                    opts.ProjectName,
                    opts.ScaAppUrl,
                    opts.ManifestsPath,
                    opts.ResolverResultPath,
                    new SastScanArguments()
                    {
                        SastServer = opts.SastServer,
                        SastUserName = opts.SastUserName,
                        SastPassword = opts.SastPassword,
                        SastProjectId = opts.SastProjectId,
                        SastProjectName = opts.SastProjectName,
                        SastResultPath = opts.SastResultPath
                    },
                    accessControlCredentials,
                    CliConfigurationProvider.GetScaResolverVersion(),
                    opts.ScanTags,
                    opts.BreakOnManifestFailure,
                    opts.ContainersResultPath);

            await RunCloudLogic(container, reportResult, opts);
        }

        /// <summary>
        /// Shared post-processing for cloud results, in a fixed order: status check, warnings,
        /// summaries, report link, report download, policy check, threshold check. Each failing
        /// check ends the process, so when both policy and threshold fail the exit code is
        /// PolicyFailure.
        /// </summary>
        private static async Task RunCloudLogic(IComponentContext container, ScaAppResult reportResult, ScaResolverConfiguration opts)
        {
            _logger.Info($"Scan Id: {reportResult.ScanId}");

            if (reportResult.ScanStatusCode != ScanStatusCode.Done)
            {
                _logger.Info($"Scan was not successful with status: {reportResult.ScanStatusCode}");
                BypassExitCode(opts, (int)ExitCode.Error);
            }

            PrintRiskReportWarnings(reportResult.RiskReportWarnings);
            PrintScanSummary(reportResult, opts);
            PrintScanContainersResults(reportResult);
            PrintReportLink(reportResult);

            // Reports are downloaded before the break checks, so they are saved even when the run
            // then fails on policy or threshold.
            var reportExporter = container.Resolve<IRiskReportExporter>();
            await reportExporter.DownloadReports(reportResult.ScanId, opts.ProjectName, opts.ReportPath, opts.ReportType, opts.ReportContent, opts.ReportExtension);

            if (PolicyViolationCalculator.ShouldBreakBuild(reportResult.PolicyEvaluation))
            {
                // ShouldBreakBuild makes the decision; this list only feeds the messages and holds
                // violated policies whose actions break the build.
                var breakingPolicies = reportResult.PolicyEvaluation.Where(p => p.IsViolated && p.Actions.BreakBuild).ToList();

                // Example: two breaking policies give "Policies violated! ... violating defined
                // policies"; one, or zero, gives the singular "Policy".
                string policyTerm = breakingPolicies.Count > 1 ? "policies" : "policy";

                _logger.Warning(policyTerm.ToPascalCase(CultureInfo.InvariantCulture) + " violated! Scan indicates your project is violating defined " + policyTerm + " with breaking build");

                foreach (PolicyDto policy in breakingPolicies)
                {
                    _logger.Warning($"{policy.Name} violated!");
                }

                BypassExitCode(opts, (int)ExitCode.PolicyFailure);
            }

            // The threshold comes from the SeverityThreshold option and is compared against the
            // summary counts by ScanRiskCalculator.
            if (ScanRiskCalculator.IsThresholdExceeded(reportResult.RiskReportSummary, opts.SeverityThreshold))
            {
                _logger.Warning($"Threshold exceeded! Scan indicates your project has vulnerabilities with severity {opts.SeverityThreshold}, exceeding your predefined threshold." +
                                 "Review report for more detailed information");
                BypassExitCode(opts, (int)ExitCode.ThresholdFailure);
            }
        }

        /// <summary>
        /// Maps the configuration onto ScanArguments for both the online and offline executors.
        /// Local dependency resolution is always on and partial results are always off, whatever
        /// the options say.
        /// </summary>
        private static ScanArguments GenerateScanArguments(ScaResolverConfiguration opts)
        {
            var scaArguments = new ScanArguments()
            {
                ShouldResolveDependenciesLocally = true,
                ExcludePatterns = new ScanFilePattern(opts.ExcludePatterns),
                OverrideDefaultExcludePattern = opts.OverrideDefaultExcludes,
                ShouldResolvePartialResults = false,
                IgnoreDevDependencies = opts.IgnoreDevDependencies,
                IgnoreTestDependencies = opts.IgnoreTestDependencies,
                ProjectRelativePathsToPythonVersionsMapping = opts.PythonVersion == null ? new Dictionary<string, PythonVersion>() :  new Dictionary<string, PythonVersion>()
                {
                    { "*", opts.PythonVersion.Value }
                },
                ExtractArchives = opts.ExtractArchives,
                ExtractDepth = opts.ExtractDepth,
                AdditionalScanArguments = opts.AdditionalScanArguments,
                GradleDevDependenciesScopes = opts.GradleDevDependenciesScopes,
                GradlePluginDependenciesScopes = opts.GradlePluginDependenciesScopes,
                GradleIncludedScopes = opts.GradleIncludeScopes,
                GradleExcludedScopes = opts.GradleExcludedScopes,
                GradleModulesToIgnore = opts.GradleModulesToIgnore,
                GradleModulesToInclude = opts.GradleModulesToInclude,
                ShouldUseNewTreeStructure = opts.ShouldUseNewTreeStructure,
                Proxies = opts.Proxies,
                EnableContainerScan = opts.EnableContainerScan,
                ContainersImages = opts.ContainersImages,
                ContainersImagesCachePath = SanitizePath(opts.ContainersImagesCacheDirectory),
                NugetCliPath = opts.NugetCliPath,
                NetRcPath = opts.NetRcPath,
                IvyReportTarget = opts.IvyReportTarget,
                IvyReportFilesDir = opts.IvyReportFilesDir,
                PipDepTreeVersion = opts.PipDepTreeVersion,
                GraphvizVersion = opts.GraphvizVersion,
                AdditionalManifestPatterns = opts.AdditionalManifestPatterns,
                ParameterSanitization = !opts.DisableParameterSanitization
            };

            return scaArguments;
        }

        private static void PrintRiskReportWarnings(IReadOnlyCollection<RiskReportWarningDto> riskReportWarnings)
        {
            // A null or empty warning list logs nothing.
            if (riskReportWarnings.IsNullOrEmpty())
            {
                return;
            }

            foreach (var riskReportWarning in riskReportWarnings)
            {
                // The code and the affected files are also attached as structured data, so each
                // warning keeps its locations in the log.
                _logger.Warning($"Scan warning: {riskReportWarning.WarningCode}", null, new
                {
                    Code = riskReportWarning.WarningCode,
                    Locations = riskReportWarning.AffectedFiles
                });
            }
        }

        /// <summary>
        /// Prints package and vulnerability counts and violated policies when the result has a
        /// summary. It expects PolicyEvaluation to be non-null whenever the summary is present,
        /// because Any is called on it. The hints about local-only analysis and the saved evidence
        /// file print even without a summary.
        /// </summary>
        private static void PrintScanSummary(ScaAppResult result, IMultiSourceConfiguration opts)
        {
            RiskReportSummaryDto stats = result.RiskReportSummary;
            IReadOnlyCollection<PolicyDto> policyResults = result.PolicyEvaluation;

            Console.WriteLine();
            Console.WriteLine();

            if (stats != null)
            {
                Console.WriteLine("################################## Scan Summary ##################################");
                Console.WriteLine($"Dependencies Found :\t\t\t{stats.TotalPackages} (from which {stats.DirectPackages} are direct)");
                Console.WriteLine();
                Console.WriteLine($"High severity vulnerabilities:\t\t{stats.HighVulnerabilityCount}");
                Console.WriteLine($"Medium severity vulnerabilities:\t{stats.MediumVulnerabilityCount}");
                Console.WriteLine($"Low severity vulnerabilities:\t\t{stats.LowVulnerabilityCount}");

                if (policyResults.Any(p => p.IsViolated))
                {
                    Console.WriteLine();
                    Console.WriteLine("Violated policies found:");
                    Console.WriteLine();

                    foreach (PolicyDto policy in policyResults.Where(p => p.IsViolated))
                    {
                        // One line per violated policy, listing only its violated rule names
                        // separated by ", ", e.g. a policy P with violated rules R1 and R2 prints
                        // "P:\t\tR1, R2".
                        Console.WriteLine(policy.Name + ":\t\t" + string.Join(", ", policy.Rules.Where(r => r.IsViolated).Select(r => r.Name)));
                    }
                }

                Console.WriteLine("##################################################################################");
            }

            if (opts.DisableEvidenceCloudAnalysis)
            {
                Console.WriteLine("Resolved packages were not analyzed in the cloud, omit the \'-l/--disable-cloud-analysis\' flag to perform the analysis.");
            }

            if (!string.IsNullOrWhiteSpace(opts.SaveEvidencePath))
            {
                Console.WriteLine($"Resolved packages information was saved in the {opts.SaveEvidencePath} file.");
            }
        }

        private static void PrintReportLink(ScaAppResult result)
        {
            // The link is printed only when the result has a non-blank report URL, which an
            // offline result may not have.
            if (!string.IsNullOrWhiteSpace(result.RiskReportUrl))
            {
                Console.WriteLine($"Full report available at: {result.RiskReportUrl}");
            }
        }

        /// <summary>
        /// Container counts come from the same RiskReportSummary as the package counts; without a
        /// summary the whole block is skipped.
        /// </summary>
        private static void PrintScanContainersResults(ScaAppResult result)
        {
            RiskReportSummaryDto containersRiskReportSummary = result.RiskReportSummary;

            if (containersRiskReportSummary == null)
            {
                return;
            }

            Console.WriteLine();
            Console.WriteLine("####################### Containers Vulnerabilities Results #######################");
            Console.WriteLine();
            Console.WriteLine($"High severity containers vulnerabilities:\t\t{containersRiskReportSummary.HighContainersVulnerabilityCount}");
            Console.WriteLine($"Medium severity containers vulnerabilities:\t\t{containersRiskReportSummary.MediumContainersVulnerabilityCount}");
            Console.WriteLine($"Low severity containers vulnerabilities:\t\t{containersRiskReportSummary.LowContainersVulnerabilityCount}");
            Console.WriteLine("##################################################################################");
            Console.WriteLine();
        }

        /// <summary>
        /// An empty or missing SSO provider name means username, password and account are used;
        /// otherwise only the provider name and the account are used, and any username or password
        /// is ignored.
        /// </summary>
        private static AccessControlCredentials CreateAccessControlCredentials(IMultiSourceConfiguration opts)
        {
            return opts.SsoProviderName.IsNullOrEmpty()
                ? new AccessControlCredentials(opts.Username, opts.Password, opts.Account)
                : new AccessControlCredentials(opts.SsoProviderName, opts.Account);
        }

        #region Container

        /// <summary>
        /// Registers the executor for the mode: offline gets only OfflineScanExecutor, every other
        /// mode gets the cloud client module, IScaAppClient and CloudScanExecutor. Then come the
        /// shared SAST, image resolver, proxy, resolver and logger registrations. Several
        /// registrations are lambdas that read the static _logger when they are resolved, so
        /// InitLogger must have run first.
        /// </summary>
        private static ILifetimeScope CreateContainer(IScaAppClientConfiguration scaAppClientConfiguration, ExecutionMode mode)
        {
            var builder = new ContainerBuilder();

            if (mode == ExecutionMode.Offline)
            {
                builder.RegisterType<OfflineScanExecutor>();
            }
            else
            {
                var scaAppClientRegistrar = new ScaAppClientRegistrar(scaAppClientConfiguration);
                builder.RegisterModule(scaAppClientRegistrar);

                builder.RegisterType<ScaAppClient.ScaAppClient>()
                    .As<IScaAppClient>();

                builder.RegisterType<CloudScanExecutor>();
            }

            builder.RegisterMicroserviceCommunication();
            RegisterSastConfigurations(builder, scaAppClientConfiguration);

            builder.RegisterType<SastService>()
                .AsImplementedInterfaces();

            builder.RegisterImageResolver(false);

            // The proxy service receives the same configuration object that drives the client
            // registrations, plus the shared logger.
            builder.Register(_ => new ClientProxyService(scaAppClientConfiguration, _logger)).As<IClientProxyService>();

            //resolver registration
            builder.RegisterModule<ScaResolverRegistrar>();

            //others
            builder.Register(_ => _logger).AsImplementedInterfaces();
            // Any component that asks for a CancellationToken gets None, so work started through
            // the container cannot be cancelled by a token.
            builder.Register(_ => CancellationToken.None).AsSelf();

            return builder.Build();
        }

        /// <summary>
        /// Sets up the SAST pieces from the client configuration: a logger for SastServerProvider,
        /// the provider module, a singleton client configuration built from the timeout settings,
        /// and a singleton server provider.
        /// </summary>
        private static void RegisterSastConfigurations(ContainerBuilder builder, IScaAppClientConfiguration scaAppClientConfiguration)
        {
            builder.Register(_ => LogManager.GetLogger(typeof(SastServerProvider))).AsImplementedInterfaces();

            builder.RegisterModule<SastProviderRegistrar>();

            builder.Register(_ => new SastClientConfiguration()
            {
                OldResultsThresholdMinutes = scaAppClientConfiguration.OldResultsThresholdMinutes,
                EngineResultsSendTimeOut = scaAppClientConfiguration.EngineResultsSendTimeOutMinutes,
                EngineResultsReceiveTimeOut = scaAppClientConfiguration.EngineResultsReceiveTimeOutMinutes
            }).As<ISastClientConfiguration>().SingleInstance();

            // Registered after SastProviderRegistrar, so by Autofac's default of the last
            // registration winning this is the ISastServerProvider that gets resolved even if the
            // module registers one too. Example: OldResultsThresholdMinutes of 30 becomes a
            // 30-minute TimeSpan.
            builder.Register(ctx =>
                    new SastServerProvider(
                        ctx.Resolve<IClientsProvider>(),
                        LogManager.GetLogger(typeof(SastServerProvider)),
                        TimeSpan.FromMinutes(scaAppClientConfiguration.OldResultsThresholdMinutes),
                        null))
                .As<ISastServerProvider>()
                .SingleInstance();
        }

        #endregion

        #region Logger

        /// <summary>
        /// An absolute LogsDirectory is used exactly as given. A relative one becomes a folder
        /// under the executable's directory with a subfolder named after the sanitized project
        /// name, created if missing (see SanitizePath). Quiet turns off console output, and the
        /// LogLevel enum name becomes the event level.
        /// </summary>
        private static void InitLogger(ScaResolverConfiguration opts)
        {
            var sanitizedLogDirectoryPath = SanitizePath(opts.LogsDirectory, opts.ProjectName);

            Console.WriteLine($"Writing logs to {sanitizedLogDirectoryPath}");

            LogManager.Initialize(new ExtendedLoggerFactory(new CustomLoggerConfiguration
            {
                Pretty = true,
                LogFileLocation = sanitizedLogDirectoryPath,
                EnableStdout = !opts.Quiet,
                LogEventLevel = opts.LogLevel.ToString(),
                EnableMetrics = false
            }, null));

            _logger = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Always logs the tool version; the command line, working directory and binary location
        /// are logged only when LogLevel is Debug or lower.
        /// </summary>
        private static void LogToolInfo(IEnumerable<string> args, IMultiSourceConfiguration options)
        {
            _logger.Info($"Tool version: {CliConfigurationProvider.GetScaResolverVersion()}");

            if (options.LogLevel > LogLevel.Debug)
            {
                return;
            }

            // The short and long names of the two password options are read by reflection from
            // their OptionAttribute, so renaming those flags updates the masking with them.
            OptionAttribute[] passwordOptionAttributes =
            [
                (OptionAttribute)Attribute.GetCustomAttribute(
                    typeof(IScaConfigurationFlags).GetProperty("Password"),
                    typeof(OptionAttribute)),
                (OptionAttribute)Attribute.GetCustomAttribute(
                    typeof(ISastConfigurationFlags).GetProperty("SastPassword"),
                    typeof(OptionAttribute)),
            ];

            // The fold carries a flag saying whether the previous argument was a password option,
            // and if so writes a fixed mask in place of the current argument. Example: if --pw is
            // one of those names, the arguments [--pw, s3cret, -v] are logged as "[--pw
            // ************* -v ]".
            var arguments = args.Aggregate(
                    (Builder: new StringBuilder("["), IsPassword: false),
                    (aggr, arg) =>
                    {
                        var (argsBuilder, isPassword) = aggr;
                        if (isPassword)
                        {
                            return (Builder: argsBuilder.Append("************* "), IsPassword: false);
                        }

                        return (
                            Builder: argsBuilder.Append(arg).Append(' '),
                            IsPassword: passwordOptionAttributes.Any(x =>
                                x.ShortName.EqualsIgnoreCase(arg.Trim().TrimStart('-')) ||
                                x.LongName.EqualsIgnoreCase(arg.Trim().TrimStart('-')))
                        );
                    })
                .Builder.Append(']')
                .ToString();

            // GetEntryAssembly can be null in some hosts, so the executing assembly is used as a
            // fallback when building the logged location.
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

            string location = Path.Combine(AppContext.BaseDirectory, assembly.ManifestModule.ScopeName);

            _logger.Debug($"Command-line arguments: {arguments}, working directory: {Directory.GetCurrentDirectory()}, location: {location}");
        }

        #endregion

        #region Internals
        
        /// <summary>
        /// Requires a non-blank directory. A fully qualified path is returned unchanged, with the
        /// filename ignored and nothing created. Otherwise all leading dots and separator
        /// characters are trimmed and the path is rooted at the running executable's folder, with
        /// the sanitized filename added as a last folder and created if missing. Example: "../logs"
        /// with filename null becomes "&lt;exe folder&gt;/logs", so relative input cannot climb
        /// above the executable's folder.
        /// </summary>
        private static string SanitizePath(string directory, string filename = null)
        {
            Ensure.NotNullOrWhitespace(nameof(directory), directory);

            if (Path.IsPathFullyQualified(directory)) return directory;

            var sanitizedFileName = filename is not null
                ? Sanitizers.SanitizeFileName(filename)
                : null;

            string sanitizedDirectory = directory.TrimStart('.', Path.DirectorySeparatorChar);

            // If the main module or its folder is unavailable, the empty root makes the result
            // relative to the current working directory.
            var desiredPath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName) ?? string.Empty, sanitizedDirectory,
                sanitizedFileName ?? string.Empty);

            if (!Directory.Exists(desiredPath))
            {
                Directory.CreateDirectory(desiredPath);
            }

            return desiredPath;
        }
        #endregion
    }
}
