/*
 * Reads a Yarn v1 lockfile line by line into a map from each entry's header, with quotes and the
 * trailing colon removed, to its version, resolved, integrity and dependency lists. ValidateFile
 * checks only that the second line is the v1 marker. Rows are grouped into entries at blank lines
 * or at an unindented header row.
 */
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Yarn.DependencyProvider;

public sealed class YarnLockParser : IYarnLockParser
{
	private const string PackageVersionChildPattern = "^    \"?(?<package>[^\"]*)\"? \"?(?<version>[^\"]*)\"?$";
	private const string PackageVersionChildReplacePattern = "${package}@${version}";
	
	public bool ValidateFile(string lockFilePath)
	{
		using (var reader = new StreamReader(lockFilePath))
		{
			// A file with fewer than two lines is rejected.
			if (reader.ReadLine() == null) return false;
			if (reader.ReadLine() is not { } versionRow) return false;
			if (!versionRow.Equals(@"# yarn lockfile v1")) return false;
			return true;
		}
	}

	public Dictionary<string, YarnPackageLockDependency> ParseFile(string lockFilePath)
	{
		using (var reader = new StreamReader(lockFilePath))
		{
			// The first two lines are discarded without being checked; ValidateFile is where the format
			// is confirmed.
			reader.ReadLine();
			reader.ReadLine();
			string? row = reader.ReadLine();

			Dictionary<string, YarnPackageLockDependency> dependencies = new();
			List<string> packageRows = new();

			while (row != null)
			{
				if (row == string.Empty)
				{
					if (packageRows.Count > 0) ParsePackageString(packageRows, dependencies);
					packageRows.Clear();
				}
				else if (packageRows.Count > 0 && !row.StartsWith(" "))
				{
					// The header row that closes the pending entry also starts the next one.
					ParsePackageString(packageRows, dependencies);
					packageRows.Clear();
					packageRows.Add(row);
				}
				else
					packageRows.Add(row);

				row = reader.ReadLine();
			}

			// Flushes the last entry, since the file may end without a blank line.
			if (packageRows.Any()) ParsePackageString(packageRows, dependencies);

			return dependencies;
		}
	}

	private static void ParsePackageString(IList<string> packageRows, IDictionary<string, YarnPackageLockDependency> dependencies)
	{
		YarnPackageLockDependency yarnPackageLockDependency = new();
		// The header "\"foo@^1.0.0\", \"foo@^1.2.0\":" becomes the key "foo@^1.0.0, foo@^1.2.0",
		// which is the form the provider splits on ", ".
		string dependencyName = packageRows[0].Replace("\"", "").TrimEnd(':');

		for (int i = 1; i < packageRows.Count; i++)
		{
			var row = packageRows[i].Replace("\"", "");

			// Each field keeps the last space-separated token, so "  version 1.2.3" gives "1.2.3".
			if (row.StartsWith("  version"))
				yarnPackageLockDependency.Version = row.Split(" ").Last();
			else if (row.StartsWith("  resolved"))
				yarnPackageLockDependency.Resolved = row.Split(" ").Last();
			else if (row.StartsWith("  integrity"))
				yarnPackageLockDependency.Integrity = row.Split(" ").Last();
			else if (row.StartsWith("  dependencies:"))
			{
				List<string> dependenciesRows = packageRows.Skip(i + 1).ToList();
				yarnPackageLockDependency.Dependencies = ParseDependencies(dependenciesRows);
				// Skipping ahead by the parsed count stops the nested rows from being read again
				// as fields.
				if (yarnPackageLockDependency.Dependencies != null) i += yarnPackageLockDependency.Dependencies.Count;
			}
			else if (row.StartsWith("  optionalDependencies:"))
			{
				List<string> optionalDependenciesRows = packageRows.Skip(i + 1).ToList();
				yarnPackageLockDependency.OptionalDependencies = ParseDependencies(optionalDependenciesRows);
				if (yarnPackageLockDependency.OptionalDependencies != null)
					i += yarnPackageLockDependency.OptionalDependencies.Count;
			}
		}

		// A repeated header overwrites the earlier entry.
		dependencies[dependencyName] = yarnPackageLockDependency;
	}

	/// <summary>
	/// Stops at the first row not indented four spaces. A row the pattern does not match is kept as
	/// it is, only trimmed.
	/// </summary>
	private static List<string> ParseDependencies(IList<string> packageRows)
	{
		var dependencies = new List<string>();
		foreach (var row in packageRows)
		{
			if (!row.StartsWith("    "))
				return dependencies;

			var regexMatch = Regex.Replace(
				row,
				PackageVersionChildPattern,
				PackageVersionChildReplacePattern,
				RegexOptions.Compiled);

			dependencies.Add(regexMatch.Trim());
		}

		return dependencies;
	}
}
