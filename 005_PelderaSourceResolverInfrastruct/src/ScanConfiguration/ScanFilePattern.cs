/*
 * Turns comma-separated wildcard patterns into case-insensitive anchored regexes and tests file
 * paths against them. An instance can take in another instance's patterns through AppendPatterns,
 * which adds them to its own list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Peldera.Infra;

namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration;

public sealed class ScanFilePattern
{
    public List<Regex> Patterns { get; }

    private const string PatternSeparator = ",";

    public ScanFilePattern()
    {
        Patterns = new List<Regex>();
    }

    public ScanFilePattern(string filePatterns)
    {
        Ensure.NotNull(nameof(filePatterns), filePatterns);

        Patterns = ParseInputPatterns(filePatterns);
    }

    public ScanFilePattern(params string[] filePatterns)
    {
        Ensure.NotNull(nameof(filePatterns), filePatterns);

        // Joining with commas lets the array reuse the string parser, so an element that holds a
        // comma still splits into several patterns.
        Patterns = ParseInputPatterns(string.Join(PatternSeparator, filePatterns));
    }

    public void AppendPatterns(ScanFilePattern scanFilePattern)
    {
        Ensure.NotNull(nameof(scanFilePattern), scanFilePattern);
        Patterns.AddRange(scanFilePattern.Patterns);
    }

    /// <summary>
    /// Tries the full path first and then only its file name, so "Web.config" matches
    /// "/src/Web.config" only through the file-name check.
    /// </summary>
    public bool IsMatchingAnyPattern(string fullFilePath)
    {
        Ensure.NotNullOrWhitespace(nameof(fullFilePath), fullFilePath);

        // Test filepath
        return Patterns.Any(r => r.IsMatch(fullFilePath)) ||

               // Test filename only
               Patterns.Any(r => r.IsMatch(Path.GetFileName(fullFilePath)));
    }

    /// <summary>
    /// Each pattern is trimmed and escaped, then the escaped * becomes .* and the escaped ? becomes
    /// a dot; e.g. " *.cs" gives ^.*\.cs$.
    /// </summary>
    private static Regex ConvertFilePatternToRegex(string filePattern) =>
        new(
            pattern: "^" + Regex.Escape(filePattern.Trim())
                .Replace("\\*", ".*")
                .Replace("\\?", ".") + "$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

    /// <summary>
    /// Blank input gives no patterns, and an empty item between two commas becomes ^$, which
    /// matches only an empty string.
    /// </summary>
    private static List<Regex> ParseInputPatterns(string filePatterns) => filePatterns.IsNullOrWhitespace()
        ? new List<Regex>()
        : filePatterns.Split(PatternSeparator).Select(ConvertFilePatternToRegex).ToList();
}
