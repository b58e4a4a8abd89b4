using Autofac;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution.Container.ContainerManagement
{
    /// <summary>
    /// This class reads information about the host and initializes the pod. It stores some information about the pod.
    /// </summary>
    public sealed class ContainerInitializer : IStartable
    {
        private readonly ICommandExecutor _commandExecutor;
        private readonly IContainerConfig _containerConfig;

        private readonly IExtendedLogger _logger;

        // Use methods to set default behavior when properties are deliberately not set
        private static string _serviceAccountName;

        private static string _serviceAccount;
        private static string _releaseName;
        private static string _namespace;
        private static string _nodeName;
        private static string _image;

        private static string _name;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerInitializer"/> class.
        /// </summary>
        /// <param name="commandExecutor">The command executor.</param>
        /// <param name="containerConfig">Configuration of container.</param>
        /// <param name="logger">The logger.</param>
        public ContainerInitializer(ICommandExecutor commandExecutor, IContainerConfig containerConfig, IExtendedLogger logger)
        {
            _commandExecutor = commandExecutor;
            _containerConfig = containerConfig;
            _serviceAccountName = string.Empty;
            _serviceAccount = string.Empty;
            _releaseName = string.Empty;
            _namespace = string.Empty;
            _nodeName = string.Empty;
            _image = string.Empty;
            _name = string.Empty;
            _logger = logger;
        }

        /// <summary>
        /// Gets the pod (container) name
        /// </summary>
        /// <value>
        /// The pod name.
        /// </value>
        public static string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(_name))
                {
                    return _name;
                }

                return string.Empty;
            }

            private set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Gets the release name of the Kubernetes pod (container).
        /// </summary>
        /// <value>
        /// The pod release name.
        /// </value>
        public static string ReleaseName
        {
            get
            {
                if (!string.IsNullOrEmpty(_releaseName))
                {
                    return _releaseName;
                }

                return string.Empty;
            }

            private set
            {
                _releaseName = value;
            }
        }

        /// <summary>
        /// Gets the namespace of the Kubernetes pod (container).
        /// </summary>
        /// <value>
        /// The pod namespace.
        /// </value>
        public static string Namespace
        {
            get
            {
                if (!string.IsNullOrEmpty(_namespace))
                {
                    return _namespace;
                }

                return string.Empty;
            }

            private set
            {
                _namespace = value;
            }
        }

        /// <summary>
        /// Gets the name of the Kubernetes node this pod (container) is placed at.
        /// </summary>
        /// <value>
        /// The node name.
        /// </value>
        public static string NodeName
        {
            get
            {
                if (!string.IsNullOrEmpty(_nodeName))
                {
                    return _nodeName;
                }

                return string.Empty;
            }

            private set
            {
                _nodeName = value;
            }
        }

        /// <summary>
        /// Gets the pod (container) image name
        /// </summary>
        /// <value>
        /// The pod image.
        /// </value>
        public static string Image
        {
            get
            {
                if (!string.IsNullOrEmpty(_image))
                {
                    return _image;
                }

                return string.Empty;
            }

            private set
            {
                _image = value;
            }
        }

        /// <summary>
        /// Gets the service account of the pod (container).
        /// </summary>
        /// <value>
        /// The service account.
        /// </value>
        public static string ServiceAccount
        {
            get
            {
                if (!string.IsNullOrEmpty(_serviceAccount))
                {
                    return _serviceAccount;
                }

                return string.Empty;
            }

            private set
            {
                _serviceAccount = value;
            }
        }

        /// <summary>
        /// Gets the name of the service account of the Kubernetes pod (container).
        /// </summary>
        /// <value>
        /// The name of the service account.
        /// </value>
        public static string ServiceAccountName
        {
            get
            {
                if (!string.IsNullOrEmpty(_serviceAccountName))
                {
                    return _serviceAccountName;
                }

                return string.Empty;
            }

            private set
            {
                _serviceAccountName = value;
            }
        }

        /// <summary>
        /// Gets the information about the host and initializes the pod (container).
        /// </summary>
        public void Start()
        {
            // Only one of the two probes runs, chosen by the same IsKubernetes flag that chose the
            // command factory.
            var outputCommand = _containerConfig.IsKubernetes ? GetKubernetesOutputCommand() : GetDockerOutputCommand();

            // Start is synchronous, so this blocks on the async call. It runs in the Default
            // environment, which makes it go straight to the local shell on the host.
            var commandResult = _commandExecutor.ExecuteCommand(new CommandRequest("./", outputCommand, ExecutionEnvironment.Default) { Root = true }).GetAwaiter().GetResult();

            // On failure every field stays empty, so later Kubernetes exec commands are built with
            // an empty pod and an empty release name.
            if (!commandResult.Success)
            {
                _logger.Error("The node name has not been defined!", null, commandResult);
                return;
            }

            if (_containerConfig.IsKubernetes)
            {
                SetKubernetesOutput(commandResult);
            }
            else
            {
                SetDockerOutput(commandResult);
            }
        }

        private static string GetKubernetesOutputCommand()
        {
            // ReSharper disable once StringLiteralTypo
            return "kubectl get pod $HOSTNAME -o=jsonpath='{.metadata.name},{.metadata.namespace},{.spec.nodeName},{.spec.containers[0].image},{.spec.serviceAccount},{.spec.serviceAccountName}'";
        }

        private void SetKubernetesOutput(CommandResult commandResult)
        {
            var commandOutput = commandResult.Output.Split(',');

            // Anything other than exactly six parts, for example a value that itself contains a
            // comma, leaves every field empty.
            if (commandOutput.Length != 6)
            {
                _logger.Error("Required job values are not defined!", null, commandResult);
                return;
            }

            var containerName = commandOutput[0].Trim();

            Name = containerName;

            // The release name is taken from the pod name, so it must be derived after the pod
            // name has been trimmed.
            SetReleaseName(containerName);

            Namespace = commandOutput[1].Trim();

            NodeName = commandOutput[2].Trim();

            Image = commandOutput[3].Trim();

            ServiceAccount = commandOutput[4].Trim();

            ServiceAccountName = commandOutput[5].Trim();
        }

        private static string GetDockerOutputCommand()
        {
            return "docker inspect -f '{{.Config.Image}}' $HOSTNAME";
        }

        private void SetDockerOutput(CommandResult commandResult)
        {
            if (string.IsNullOrEmpty(commandResult.Output))
            {
                _logger.Error("Docker image not defined.", null, commandResult);
                return;
            }

            // Unlike the Kubernetes path, this output is stored without trimming, so a trailing
            // newline from the command is kept.
            Image = commandResult.Output;
        }

        private static void SetReleaseName(string name)
        {
            // The match ignores case. Example: my-relSource-abc gives my-rel.
            int sourceIndex = name.IndexOf("source", System.StringComparison.InvariantCultureIgnoreCase);

            // A match at index 0, or no match, gives an empty release name. Only text before the
            // first occurrence is kept.
            if (sourceIndex > 0)
            {
                ReleaseName = name.Substring(0, sourceIndex);
                return;
            }

            ReleaseName = string.Empty;
        }
    }
}
