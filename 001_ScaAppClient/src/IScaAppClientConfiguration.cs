/*
 * Settings for the client: server, app and authentication URLs, and the account. Also the scan
 * report wait delay and retry limit, engine result timeouts, an age threshold, and a proxy map
 * keyed by proxy type.
 */
using System.Collections.Generic;
using Peldera.SourceResolver.Infrastructure.HttpRequests;

namespace ScaAppClient
{
    public interface IScaAppClientConfiguration
    {
        public int ScanReportWaitForFinishDelayInSeconds { get; }

        public int ScanReportMaxRetries { get; }

        public string Account { get; }

        public string ServerUrl { get; }

        public string ScaAppUrl { get;  }

        public string AuthenticationServerUrl { get;  }

        /// <summary>
        /// Teams and tags are the only members with setters.
        /// </summary>
        public IReadOnlyCollection<string> ProjectTeams { get; set; }
        public IReadOnlyCollection<string> ProjectTags { get; set; }

        int OldResultsThresholdMinutes { get; }

        public IDictionary<ProxyType, Proxy> Proxies { get; }

        public int EngineResultsSendTimeOutMinutes { get; }

        public int EngineResultsReceiveTimeOutMinutes { get; }
    }
}
