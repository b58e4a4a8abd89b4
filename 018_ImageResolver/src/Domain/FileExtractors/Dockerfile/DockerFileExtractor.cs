/*
 * Returns the base images named by a Dockerfile's FROM instructions, in file order, with ARG
 * variables substituted. ARGs are recorded as lines are read, so a FROM only sees ARGs declared
 * above it. A caller's build argument replaces the default of a declared ARG. FROMs that name an
 * earlier "AS" stage or scratch are skipped, and a FROM with an unresolved variable is logged and
 * skipped. ReadBuildArgs parses .env-style files into the dictionary that ExtractImages takes.
 */
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.Domain.FileExtractors.Dockerfile;

public class DockerFileExtractor : IDockerFileExtractor
{
    private const string ScratchImage = "scratch";
    /// <summary>
    /// Only FROM and ARG lines match, in any case; every other instruction is ignored.
    /// </summary>
    private static readonly Regex InstructionRegex = new(@"^\s*(?<instruction>FROM|ARG)\s+(?<arguments>.+)$", RegexOptions.IgnoreCase);
    /// <summary>
    /// Accepts ${NAME}, ${NAME-default}, ${NAME:-default} and $NAME. Both alternatives fill the
    /// same "name" group.
    /// </summary>
    private static readonly Regex VariableRegex = new(@"\$\{(?<name>\w+)(?::?-(?<default>[^}]*))?\}|\$(?<name>\w+)");

    private readonly IExtendedLogger _logger;

    public DockerFileExtractor(IExtendedLogger logger)
    {
        _logger = logger;
    }

    public IEnumerable<string> ExtractImages(string dockerfile, IReadOnlyDictionary<string, string> buildArgs)
    {
        var args = new Dictionary<string, string>();
        var stageNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var images = new List<string>();

        foreach (var line in ReadInstructions(dockerfile))
        {
            var match = InstructionRegex.Match(line);
            if (!match.Success)
            {
                continue;
            }

            var arguments = match.Groups["arguments"].Value.Trim();
            if (match.Groups["instruction"].Value.Equals("ARG", StringComparison.OrdinalIgnoreCase))
            {
                // "ARG NAME" or "ARG NAME=default"; a build argument wins over the default.
                var parts = arguments.Split('=', 2);
                var name = parts[0].Trim();
                // A build argument only takes effect once an ARG line declares the name. A plain
                // "ARG TAG" with no default and no build argument stores null, which Substitute
                // treats as unresolved. After "ARG TAG=18", the line "ARG BASE=node:${TAG}" stores
                // "node:18".
                args[name] = buildArgs.TryGetValue(name, out var buildArg) ? buildArg
                    : parts.Length > 1 ? Substitute(parts[1].Trim().Trim('"', '\''), args) : null;
                continue;
            }

            // FROM [--platform=...] image [AS name]
            var words = arguments.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Where(w => !w.StartsWith("--")).ToList();
            if (words.Count == 0)
            {
                continue;
            }

            // With REPO undeclared, "FROM ${REPO:-nginx}:1.25 AS web" yields "nginx:1.25" and
            // records stage "web".
            var image = Substitute(words[0], args);
            // A FROM naming an earlier stage, or scratch, pulls nothing.
            var pullsImage = image != null && !stageNames.Contains(image) &&
                             !image.Equals(ScratchImage, StringComparison.OrdinalIgnoreCase);
            // pullsImage is computed before this stage's own name is added, so only earlier stages
            // count. The name is recorded even when the image is unresolved.
            if (words.Count >= 3 && words[1].Equals("AS", StringComparison.OrdinalIgnoreCase))
            {
                stageNames.Add(words[2]);
            }

            if (image == null)
            {
                _logger.Warning($"Could not resolve the image of '{line.Trim()}' in {dockerfile}: an ARG has no value");
            }
            else if (pullsImage)
            {
                images.Add(image);
            }
        }

        if (images.Count == 0)
        {
            _logger.Debug($"No base image found in {dockerfile}");
        }

        return images;
    }

    /// <summary>
    /// Skips blank lines, '#' lines and lines without '=', and removes a leading "export ". Each
    /// line is split at its first '=' and quotes are trimmed from both ends; a later line overrides
    /// an earlier key. For example, export TAG="1.2=a" gives TAG = 1.2=a.
    /// </summary>
    public Dictionary<string, string> ReadBuildArgs(string envFile)
    {
        var buildArgs = new Dictionary<string, string>();
        foreach (var line in File.ReadAllLines(envFile))
        {
            var trimmed = line.Trim();
            if (trimmed.Length == 0 || trimmed.StartsWith('#') || !trimmed.Contains('='))
            {
                continue;
            }

            if (trimmed.StartsWith("export "))
            {
                trimmed = trimmed["export ".Length..].TrimStart();
            }

            var parts = trimmed.Split('=', 2);
            buildArgs[parts[0].Trim()] = parts[1].Trim().Trim('"', '\'');
        }

        return buildArgs;
    }

    /// <summary>
    /// Replaces $NAME, ${NAME} and ${NAME:-default}; null when a variable has neither a value nor a
    /// default.
    /// </summary>
    private static string Substitute(string value, IReadOnlyDictionary<string, string> args)
    {
        var unresolved = false;
        var result = VariableRegex.Replace(value, m =>
        {
            // An empty value counts as unset, so both default forms fall back to their default.
            // For example, "$REG/app" with REG empty and no default makes the whole result null.
            if (args.TryGetValue(m.Groups["name"].Value, out var argValue) && !string.IsNullOrEmpty(argValue))
            {
                return argValue;
            }

            if (m.Groups["default"].Success)
            {
                return m.Groups["default"].Value;
            }

            unresolved = true;
            return string.Empty;
        });

        // Returning null rather than a partly filled string means a half-resolved reference is
        // never returned as an image.
        return unresolved ? null : result;
    }

    /// <summary>
    /// Lines with backslash continuations joined and comments dropped.
    /// </summary>
    private static IEnumerable<string> ReadInstructions(string dockerfile)
    {
        var current = string.Empty;
        foreach (var line in File.ReadAllLines(dockerfile))
        {
            // A '#' line is dropped even inside a continuation, and the continuation carries on
            // with the next line.
            if (line.TrimStart().StartsWith('#'))
            {
                continue;
            }

            if (line.TrimEnd().EndsWith('\\'))
            {
                // The backslash is removed and a space appended: "FROM \" followed by "node:18"
                // becomes "FROM  node:18", which the regex still matches.
                current += line.TrimEnd().TrimEnd('\\') + " ";
                continue;
            }

            yield return current + line;
            current = string.Empty;
        }

        // A file that ends on a continuation still yields the collected text.
        if (current.Length > 0)
        {
            yield return current;
        }
    }
}
