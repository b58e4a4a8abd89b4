/*
 * Gathers pip options from requirements-file lines and renders them as one option string for pip
 * install. Each Update method matches its flags in a line and checks the value: an absolute URL
 * that is reachable, an existing local file, or a host name. Values that fail the check are
 * dropped silently. Index URLs and the trusted host keep only the last accepted value, while
 * constraints accumulate in order, duplicates included. State lives in the instance across calls,
 * so GetOptions reflects every line fed in before it is called.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Peldera.SourceResolver.Infrastructure.Extensions;
using Peldera.SourceResolver.Infrastructure.HttpRequests;

namespace Peldera.SourceResolver.Pip.CommandExecution
{
    internal sealed class RequirementFileFlagCollector : IRequirementFileFlagCollector
    {
        /// <summary>
        /// The value group takes the rest of the line. So "-i U1 --extra-index-url U2" gives one
        /// match whose value "U1 --extra-index-url U2" contains spaces, is not a well-formed URI,
        /// and is skipped.
        /// </summary>
        private const string IndexOptionsRegexFormat = @"(?<flag>-i|--index-url|--extra-index-url)\s+(?<value>.*)";
        /// <summary>
        /// Captures an optional run of quote characters before the value and requires the same run
        /// after it. So -c "c.txt", -c 'c.txt' and -c c.txt all give the value c.txt.
        /// </summary>
        private const string ConstraintsOptionsRegexFormat = @"(?<flag>-c|--constraint)\s+(?<delimeter>[""']*)(?<value>[^""']*)\k<delimeter>";
        private const string GeneralOptionsRegexFormat = @"(?<flag>--trusted-host)\s+(?<value>.*)";

        private readonly IRestClient _restClient;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Constraint paths or URLs in the order accepted, and GetOptions emits one --constraint
        /// per entry.
        /// </summary>
        private IList<string> Constraints { get; }
        private string ExtraIndexUrl { get; set; }
        private string IndexUrl { get; set; }
        private string TrustedHost { get; set; }

        public RequirementFileFlagCollector(
            IRestClient restClient,
            IFileSystem fileSystem)
        {
            Constraints = new List<string>();
            _restClient = restClient;
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Stores only well-formed absolute URIs for which UrlIsUnreachable returns false, and the
        /// network check runs only for well-formed values. -i and --index-url share IndexUrl, so a
        /// later accepted line replaces an earlier one.
        /// </summary>
        public async Task UpdateIndexOptions(string requirementLine)
        {
            var regex = new Regex(IndexOptionsRegexFormat);
            var matches = regex.Matches(requirementLine);

            foreach (Match match in matches)
            {
                var flag = match.Groups["flag"].Value;
                var value = match.Groups["value"].Value.Trim();
                var skip = !Uri.IsWellFormedUriString(value, UriKind.Absolute) ||
                           await _restClient.UrlIsUnreachable(value);

                if (skip)
                {
                    continue;
                }

                switch (flag)
                {
                    case "-i":
                    case "--index-url":
                        IndexUrl = value;
                        break;
                    case "--extra-index-url":
                        ExtraIndexUrl = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Relative constraint paths are resolved against directoryName, dropped if the file does
        /// not exist, then stored relative to directoryName again: with "/p", "./sub/../c.txt"
        /// resolves to "/p/c.txt" and is stored as "c.txt". Absolute URLs skip the file check and
        /// are dropped only when UrlIsUnreachable returns true.
        /// </summary>
        public async Task UpdateInstallOptions(string directoryName, string requirementLine)
        {
            var regex = new Regex(ConstraintsOptionsRegexFormat);
            var matches = regex.Matches(requirementLine);

            foreach (Match match in matches)
            {
                var flag = match.Groups["flag"].Value;
                var value = match.Groups["value"].Value.Trim();

                if (!Uri.IsWellFormedUriString(value, UriKind.Absolute))
                {
                    value = _fileSystem.Path.GetFullPath(value, directoryName);
                    if (!_fileSystem.File.Exists(value))
                    {
                        continue;
                    }

                    value = _fileSystem.Path.GetRelativePath(directoryName, value);
                }
                else if (await _restClient.UrlIsUnreachable(value))
                {
                    continue;
                }

                switch (flag)
                {
                    case "-c":
                    case "--constraint":
                        Constraints.Add(value);
                        break;
                }
            }
        }

        /// <summary>
        /// Stores the --trusted-host value when Uri.CheckHostName classifies it as anything but
        /// Unknown, and the last accepted value wins. It makes no network call, so unlike the other
        /// Update methods it is synchronous.
        /// </summary>
        public void UpdateGeneralOptions(string requirementLine)
        {
            var regex = new Regex(GeneralOptionsRegexFormat);
            var matches = regex.Matches(requirementLine);

            foreach (Match match in matches)
            {
                var flag = match.Groups["flag"].Value;
                var value = match.Groups["value"].Value.Trim();

                var skip = Uri.CheckHostName(value) == UriHostNameType.Unknown;

                if (skip)
                {
                    continue;
                }

                TrustedHost = flag switch
                {
                    "--trusted-host" => value,
                    _ => TrustedHost,
                };
            }
        }

        /// <summary>
        /// Joins the stored options in the order index URL, extra index URL, trusted host,
        /// constraints. An empty part still leaves its separating space and only the ends are
        /// trimmed. IndexUrl U, TrustedHost H and constraints a, b give "--index-url U
        /// --trusted-host H --constraint a --constraint b". Nothing stored gives an empty string.
        /// </summary>
        public string GetOptions()
        {
            var indexUrl = string.IsNullOrEmpty(IndexUrl) ? string.Empty : "--index-url " + IndexUrl;
            var trustedHost = string.IsNullOrEmpty(TrustedHost) ? string.Empty : "--trusted-host " + TrustedHost;
            var extraIndexUrl = string.IsNullOrEmpty(ExtraIndexUrl) ? string.Empty : "--extra-index-url " + ExtraIndexUrl;
            // Each step appends " --constraint x" and trims, which removes the leading space from
            // the first step: "" becomes "--constraint a", then "--constraint a --constraint b".
            var constraints = Constraints.Aggregate(string.Empty,
                (current, constraint) => (current + " --constraint " + constraint).Trim());

            return $"{indexUrl} {extraIndexUrl} {trustedHost} {constraints}".Trim();
        }
    }
}
