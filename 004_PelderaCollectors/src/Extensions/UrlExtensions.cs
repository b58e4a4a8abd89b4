/*
 * Normalises repository URLs from GitHub, GitLab and Bitbucket into https form and checks URL
 * shapes, using case-insensitive regexes compiled once. FixUrl is the entry point. It passes
 * non-repository URLs through only when they start with http, strips a trailing .git, then routes
 * to the GitHub, Bitbucket or GitLab fixer by host. Each fixer keeps its regex's captured
 * host-and-path group and turns an SSH-style host colon into a slash. An empty string marks a
 * rejected URL.
 */
using System;
using Peldera.Infra;
using System.Text.RegularExpressions;

namespace Peldera.Collectors.Extensions;

public class UrlExtensions
{
    /// <summary>
    /// Captures github.com, a colon or slash, and exactly two path segments, so anything after
    /// owner and repository is dropped.
    /// </summary>
    private static readonly Regex GithubPatternRegex = new(".*?(github\\.com(:|\\/)[\\w\\d-.]+\\/[\\w\\d-.]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// The unescaped dots match any character, and the repeated group takes every following path
    /// segment, so GitLab URLs keep their whole path; the Bitbucket pattern works the same way.
    /// </summary>
    private static readonly Regex GitlabPattern = new(".*?(gitlab.com.([a-zA-Z0-9\\-_.]+(\\/)?)+)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private static readonly Regex BitBucketPattern = new(".*?(bitbucket.org.([a-zA-Z0-9\\-_.]+(\\/)?)+)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Anchored at both ends: an optional http or https scheme, a dotted host, then at least one
    /// more allowed URL character.
    /// </summary>
    private static readonly Regex UrlPatternRegex = new(@"^(?:http(s)?:\/\/)?[\w.-]+(?:\.[\w\.-]+)+[\w\-\._~:/?#[\]@!\$&'\(\)\*\+,;=.]+$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// Returns an empty string for non-GitHub URLs. API URLs become github.com plus their last
        /// two path segments. Other GitHub URLs are cut to host, owner and repository by the regex,
        /// and a GitHub URL the regex cannot match is returned unchanged.
        /// </summary>
        public static string FixGitUrl(string url)
        {
            if (!IsGithubUrl(url))
            {
                return string.Empty;
            }
                
            // API URLs are split positionally, so the URL must end in owner/repository with no
            // trailing slash or extra segment.
            if (url.StartsWith("http://api.github/", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://api.github", StringComparison.OrdinalIgnoreCase))
            {
                var split = url.Split("/");
                return "https://github.com/" + split[split.Length - 2] + "/" + split[split.Length - 1];
            }

            var matches = GithubPatternRegex.Matches(url);

            if (matches.Count > 0 && matches[0].Success && matches[0].Groups.Count > 1)
            {
                string groupValue = matches[0].Groups[1].Value;
                return "https://" + groupValue.Replace("github.com:", "github.com/");
            }

            return url;
        }

        public static string FixUrl(string originalUrl)
        {
            // These host words are matched case-sensitively, while the routing checks below ignore
            // case.
            if (!originalUrl.Contains("gitlab") &&
                !originalUrl.Contains("github") &&
                !originalUrl.Contains("bitbucket"))
            {
                return originalUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                    ? originalUrl
                    : string.Empty;
            }
            
            // A trailing .git (four characters) is removed before routing, so the fixers see the
            // bare repository path.
            originalUrl = originalUrl.EndsWith(".git") 
                ? originalUrl.Substring(0, originalUrl.Length - 4) 
                : originalUrl;

            if (IsGithubUrl(originalUrl))
            {
                return FixGitUrl(originalUrl);
            }

            if (IsBitBucketUrl(originalUrl))
            {
                return FixBitBucketUrl(originalUrl);
            }

            // Only URLs the GitLab pattern matches are rewritten; anything else that mentioned a
            // host word comes back with only the .git suffix removed.
            return !MatchesGitlabUrl(originalUrl) ? originalUrl : FixGitLabUrl(originalUrl);
        }

        private static bool MatchesGitlabUrl(string url)
        {
            var matches = GitlabPattern.Matches(url);
            return matches.Count > 0 && matches[0].Success && matches[0].Groups.Count > 1;
        }

        private static string FixGitLabUrl(string url)
        {
            var matches = GitlabPattern.Matches(url);

            if (matches.Count > 0 && matches[0].Success && matches[0].Groups.Count > 1)
            {
                string groupValue = matches[0].Groups[1].Value;
                return "https://" + groupValue.Replace("gitlab.com:", "gitlab.com/");
            }

            return url;
        }
        
        private static string FixBitBucketUrl(string url)
        {
            var matches = BitBucketPattern.Matches(url);

            if (matches.Count > 0 && matches[0].Success && matches[0].Groups.Count > 1)
            {
                string groupValue = matches[0].Groups[1].Value;
                return "https://" + groupValue.Replace("bitbucket.org:", "bitbucket.org/");
            }

            return url;
        }

        public static bool IsGithubUrl(string url)
        {
            // Case-insensitive; raw.github also catches raw.githubusercontent hosts, which contain
            // that text.
            return url.ContainsIgnoreCase("github.com") || url.ContainsIgnoreCase("raw.github");
        }

        public static bool IsBitBucketUrl(string url)
        {
            return url.ContainsIgnoreCase("bitbucket");
        }

        public static bool IsValidUrl(string content)
        {
            // Both must pass: the framework's test for a well-formed absolute URI and
            // UrlPatternRegex.
            return Uri.IsWellFormedUriString(content, UriKind.Absolute) && UrlPatternRegex.Match(content).Success;
        }

        /// <summary>
        /// Maps githubusercontent onto github and SSH colons onto slashes. Returns the matched
        /// github.com/owner/repository text with no scheme and no trailing .git, or an empty string
        /// when nothing matches.
        /// </summary>
        public static string GetGithubProjectUrl(string url)
        {
            string cleanUrl = url.Replace("githubusercontent", "github").Replace("github.com:", "github.com/");

            Match match = GithubPatternRegex.Match(cleanUrl);

            return match.Success ? Regex.Replace(match.Groups[1].Value, @"\.git$", "") : string.Empty;
        }
}
