/*
 * Reads Bundler lock-file text line by line as a state machine. Unindented header lines choose the
 * section. A source header (GIT, GEM, PATH, PLUGIN SOURCE) starts collecting "  key: value"
 * options, the specs marker turns them into a source object, and the indented spec lines under it
 * become GemDependency entries with children. DEPENDENCIES lines become direct dependencies,
 * sometimes tied to a spec's source, and PLATFORMS lines are only counted. The fields holding the
 * current type, options, source and spec persist between lines. Results are never cleared, so a
 * second ProcessFile call adds to the first call's results.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.BundlerSource;
using Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.DTO;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser;

public sealed class RubyGemsLockFileParser : IRubyGemsLockFileParser
{
    /// <summary>
    /// Top-level spec lines are indented four spaces and their child lines six; ParseSpec chooses
    /// its branch by the exact indent length.
    /// </summary>
    private const int DirectDependencyVersionPaddingLength = 4;
    private const int TransitiveDependencyVersionPaddingLength = 6;
    /// <summary>
    /// Matches option lines such as "  revision: abc": group 1 is the key, group 2 the value. Spec
    /// lines fail it because their fourth character is a space.
    /// </summary>
    private readonly Regex _optionsPattern = new("^  ([a-z]+): (.*)$", RegexOptions.IgnoreCase);
    private readonly string[] _sourceTypes ={ Constants.GitString, Constants.GemString, Constants.PathString, Constants.PluginString };
    /// <summary>
    /// Holds the last source header seen; ProcessSpecsType uses it to choose a handler. It matches
    /// no case if no header came first.
    /// </summary>
    private string _type;
    private readonly IExtendedLogger _logger;
    /// <summary>
    /// Maps each source header to its factory. It is indexed only inside matching switch cases, so
    /// a lookup never misses.
    /// </summary>
    private readonly IDictionary<string, Func<IDictionary<string, IList<string>>, IBundlerSource>> _typeHandlers = new Dictionary<string, Func<IDictionary<string, IList<string>>, IBundlerSource>>
    {
        { Constants.GitString, BundlerSourceGit.FromLock },
        { Constants.GemString, BundlerSourceGem.FromLock },
        { Constants.PathString, BundlerSourcePath.FromLock },
        { Constants.PluginString, BundlerPlugin.FromLock }
    };
    public IList<GemDependency> Specs { get; private set; } = new List<GemDependency>();
    /// <summary>
    /// Receives a source object at each specs marker.
    /// </summary>
    public readonly IList<IBundlerSource> Sources = new List<IBundlerSource>();
    public IDictionary<string, GemDependency> Dependencies => _dependencies;
    /// <summary>
    /// Collects options for the current source block and is replaced at each source header. Values
    /// are lists so a repeated key, such as several remotes, keeps every value.
    /// </summary>
    private IDictionary<string, IList<string>> _opts  =  new Dictionary<string, IList<string>>();
    public IList<GemPlatform> Platforms => _platforms;
    /// <summary>
    /// Any non-indented line that is not a known header resets the state to Default, so the
    /// indented lines after an unrecognised header are ignored.
    /// </summary>
    private readonly Regex _leftAlignedPattern = new("^[^\\s]", RegexOptions.Compiled);
    /// <summary>
    /// Conflict markers anywhere in the text stop parsing before any line is read, leaving the
    /// results unchanged.
    /// </summary>
    private readonly Regex _pendingMergePattern = new("<<<<<<<|=======|>>>>>>>|\\|\\|\\|\\|\\|\\|\\|", RegexOptions.Compiled);
    /// <summary>
    /// Group 1 is an indent of exactly 2, 4 or 6 spaces, group 2 the name, group 3 the text in
    /// parentheses up to the first hyphen, group 4 the rest, and group 5 a trailing "!". For
    /// example, "    rack (2.2.3-java)" gives indent 4, name "rack", version "2.2.3" and "java".
    /// </summary>
    private readonly Regex _nameVersionPattern = new("^( {2}| {4}| {6})(?! )(.*?)(?: \\(([^-]*)(?:-(.*))?\\))?(!)?$", RegexOptions.Compiled);
    /// <summary>
    /// Accepts any line starting with two spaces.
    /// </summary>
    private readonly Regex _platformRegex = new("^  (.*)$");
    /// <summary>
    /// Holds the last top-level spec; six-space lines attach to it. A six-space line before any
    /// spec meets null and surfaces as an unreadable lock file.
    /// </summary>
    private GemDependency _currentSpec;
    /// <summary>
    /// Holds the source given to new specs. It is cleared at each source header and set again at
    /// the specs marker, so specs between the two get no source.
    /// </summary>
    private IBundlerSource _currentSource;
    private readonly IDictionary<string, GemDependency> _dependencies  =  new Dictionary<string, GemDependency>();
    private readonly IList<GemPlatform> _platforms  =  new List<GemPlatform>();

    public RubyGemsLockFileParser(IExtendedLogger logger)
    {
        _logger = logger;
    }

    // Loads the state of the parser from the file and applies appropriate
    // parser action to each line according to it's contents.
    public void ProcessFile(string lockfileContents, string lockFilePath)
    {
        // Only NullReferenceException (a dependency line before any spec, a GIT source without a
        // remote) is turned into an unreadable lock file error; other exceptions pass through unchanged.
        try
        {
            // Empty or whitespace-only content returns without touching any results.
            if(string.IsNullOrWhiteSpace(lockfileContents))
            {
                _logger.Debug($"No content found on '{lockFilePath}'");
                return;
            }
            var state = RubyGemsLockFileStatus.Default;

            if (_pendingMergePattern.IsMatch(lockfileContents))
            {
                _logger.Info("LockfileError: contains merge conflicts.");
                return;
            }

            var lockFileReader = new StringReader(lockfileContents);
            while (true)
            {
                var line = lockFileReader.ReadLine();
                if (line == null)
                {
                    break;
                }

                // Blank lines are skipped and do not change the current section.
                if (!string.IsNullOrWhiteSpace(line))
                {
                    // Headers are compared to the whole line, so they must have no indent and no
                    // trailing whitespace.
                    switch (line)
                    {
                        case Constants.DependenciesString:
                            state = RubyGemsLockFileStatus.Dependency;
                            break;
                        case Constants.PlatformsString:
                            state = RubyGemsLockFileStatus.Platform;
                            break;
                        case Constants.RubyString:
                            state = RubyGemsLockFileStatus.Ruby;
                            break;
                        case Constants.BundledString:
                            state = RubyGemsLockFileStatus.BundledWith;
                            break;
                        default:
                            // A source header sets the Source state and goes straight to
                            // ParseSource, which records the type and clears the collected
                            // options.
                            if (_sourceTypes.Contains(line))
                            {
                                state = RubyGemsLockFileStatus.Source;
                                ParseSource(line);
                                continue;
                            }
                            if (_leftAlignedPattern.IsMatch(line))
                            {
                                state = RubyGemsLockFileStatus.Default;
                                continue;
                            }
                            // Indented lines are handled by the current section's parser.
                            ParseAccordingToState(state, line);
                            break;
                    }
                }
            }
            // Sorting runs only after every line, so during parsing Specs keeps file order.
            Specs = Specs.OrderBy(d => d.Identifier).ToList();
        }
        catch (NullReferenceException ex)
        {
            _logger.Debug($"Failed to parse lock file", ex);
            // The original exception is logged only at debug level; callers see a generic
            // exception with a fixed message.
            throw new Exception("LockfileError: Lockfile is unreadable.");
        }
    }

    private void ParseAccordingToState(RubyGemsLockFileStatus state, string line)
    {
        // Only the Dependency, Platform and Source sections are parsed; lines under RUBY VERSION,
        // BUNDLED WITH or Default are ignored.
        switch (state)
        {
            case RubyGemsLockFileStatus.Dependency:
                ParseDependency(line);
                break;
            case RubyGemsLockFileStatus.Platform:
                ParsePlatform(line);
                break;
            case RubyGemsLockFileStatus.Source:
                ParseSource(line);
                break;
        }
    }

    // Handles logic assigning a parser state on encountering a new source
    // in the lockfile. If a source type handler exists the returned source
    // will be assigned to _currentSource. When indirect to a new
    // specs section in the lock file we must handle cases where there are
    // duplicate sources that would results in these sources being different
    // objects in memory despite being the same source; we use the pre-
    // existing instance from then on, avoiding duplicates.
    private void ParseSource(string line)
    {
        switch (line)
        {
            case Constants.SpecsString:
                ProcessSpecsType();
                break;
            default:
            {
                var optionsMatcher = _optionsPattern.Match(line);
                if (optionsMatcher is { Success: true })
                {
                    var value = optionsMatcher.Groups[2].Value;
                    var key = optionsMatcher.Groups[1].Value;
                    // A repeated key copies the existing list and appends, so two "remote" lines
                    // give both values in file order.
                    if (_opts.ContainsKey(key))
                    {
                        _opts[key] = new List<string>(_opts[key]);
                        _opts[key].Add(value);
                    }
                    else
                    {
                        _opts[key] = new List<string> { value };
                    }
                }
                else if (_sourceTypes.Contains(line.TrimStart()))
                {
                    _currentSource = null;
                    _opts = new Dictionary<string, IList<string>>();
                    _type = line;
                }
                else
                {
                    // Any other line in a source block is treated as a spec line.
                    ParseSpec(line);
                }
                break;
            }
        }
    }

    private void ProcessSpecsType()
    {
        switch (_type)
        {
            case Constants.PathString:
                _currentSource = _typeHandlers[_type](_opts);
                Sources.Add(_currentSource);
                break;
            case Constants.GitString:
                _currentSource = _typeHandlers[_type](_opts);
                if(Sources.Contains(_currentSource))
                {
                    _currentSource = Sources.FirstOrDefault(s => ReferenceEquals(s, _currentSource));
                }
                else
                {
                    Sources.Add(_currentSource);
                }
                break;
            case Constants.GemString:
            {
                // Remotes are stored under "remotes" in reverse order, so ["a", "b"] becomes ["b",
                // "a"]. If there is no remote option, "remotes" is left unset.
                _opts.Remove("remote", out var remote);

                if (remote != null)
                {
                    _opts["remotes"] = remote.Reverse().ToList();
                }

                _currentSource = _typeHandlers[_type](_opts);
                Sources.Add(_currentSource);
                break;
            }
            case Constants.PluginString:
                _currentSource = _typeHandlers[_type](_opts);
                Sources.Add(_currentSource);
                break;
        }
    }

    // When encountering a gem in the dependency section of a lockfile
    // instantiate a new GemDependency and store it in the Dependencies map.
    // While other dependencies will be covered in subsequent spec sections
    // GIT sources will be locked to specific commits and thus must be
    // associated with their locked commit here.
    private void ParseDependency(string line)
    {
        var match = _nameVersionPattern.Match(line);
        if (!match.Success)
        {
            return;
        }
        // Only two-space lines are direct dependencies; deeper lines in this section are skipped.
        if ((match.Groups[1]).Value.Length != 2)
        {
            return;
        }

        var name = match.Groups[2].Value;
        var version = match.Groups[3].Value;
        var exclamation = match.Groups[5].Value;

        if (!string.IsNullOrEmpty(version))
        {
            // A requirement such as "~> 1.2,>= 1.2.3" becomes "~> 1.2, >= 1.2.3".
            version = string.Join(", ", version.Split(',').Select(s => s.Trim()));
        }

        // Without parentheses, group 3 is empty, so the version wraps an empty string.
        var dep = new GemDependency(name, new GemVersion(version));

        // A trailing "!" makes the dependency share the source object of the already parsed spec
        // with the same name, if there is one.
        if (!string.IsNullOrEmpty(exclamation))
        {
            var matchingSpecs = Specs.Where((v, _) => v.Name == dep.Name).ToList();
            if (matchingSpecs.Count > 0)
            {
                dep.Source = matchingSpecs[^1].Source;
            }
        }

        var pinnedVersionPattern = new Regex("^\\s*=(.+)\\s*$");

        // Only a version with a single requirement reaches the pinned-version pattern.
        if (version.Split(',').Length == 1)
        {
            var pinnedVersionMatch = pinnedVersionPattern.Match(version);
            // An exact requirement such as "= 1.2.3" gives "1.2.3"; ">= 1.0" does not match.
            // Because the source object is shared, this overwrites the name and version every spec
            // from that source sees.
            if (pinnedVersionMatch is { Success: true } && dep.Source?.Name != null)
            {
                dep.Source.Name = name;
                dep.Source.Version = new GemVersion(pinnedVersionMatch.Groups[1].Value.Trim());
            }
        }

        if (dep.Name != null)
        {
            // A later line with the same name replaces the earlier entry.
            Dependencies[dep.Name] = dep;
        }

    }

    // Top-level specs become the current spec and are added once to Specs;
    // more deeply indented specs are added as dependencies of the current spec.
    private void ParseSpec(string line)
    {
        var match = _nameVersionPattern.Match(line);
        if (!match.Success)
        {
            return;
        }

        var rawPrefix = match.Groups[1].Value;
        var name = match.Groups[2].Value;
        var version = new GemVersion(match.Groups[3].Value);

        // Two-space lines that reach here match neither case and are dropped.
        switch (rawPrefix.Length)
        {
            case DirectDependencyVersionPaddingLength:
                // The new spec takes the current source, which is null until a specs marker has
                // created one.
                _currentSpec = new GemDependency(name, version, _currentSource);

                // A spec whose identifier is already in Specs is not added again, such as the same
                // gem listed under two sources.
                if (Specs.All(d => d.Identifier != _currentSpec.Identifier))
                {
                    Specs.Add(_currentSpec);
                }

                break;
            case TransitiveDependencyVersionPaddingLength:
                // Child entries carry their requirement as the version, such as ">= 2.0", and get
                // no source.
                var depForCurrentSpec = new GemDependency(name, version);
                _currentSpec.Dependencies.Add(depForCurrentSpec);
                break;
        }
    }

    private void ParsePlatform(string line)
    {
        // Each two-space line under PLATFORMS adds one empty GemPlatform; the platform text itself
        // is not kept.
        if (_platformRegex.Match(line).Success)
            _platforms.Add(new GemPlatform());
    }
}
