namespace Peldera.SourceResolver.FolderAnalysis.FileExtract;

/// <summary>
/// Extracts compressed archives (jars, wars, ears, zips, tgz/gz) found under a project
/// path, recursively up to a configurable depth.
/// </summary>
/// <remarks>
/// Which archive extensions and how deep to recurse are controlled by
/// <see cref="Infrastructure.ScanConfiguration.ISourceResolverConfiguration"/>
/// with an optional per-run override on
/// <see cref="Infrastructure.ScanArgumentsConfiguration.IScanArguments"/>.
/// </remarks>
public interface ICompressedFileExtractor
{
	/// <summary>
	/// Recursively extracts every archive found under <paramref name="projectPath"/>
	/// (up to the configured depth) into a sibling folder named after the archive.
	/// Each extraction goes one level deeper into the folder it produced, so nested
	/// archives discovered inside a newly created folder are extracted too — this
	/// repeats level by level until the configured depth is reached.
	/// </summary>
	/// <param name="projectPath">Root folder of the project/scan path.</param>
	/// <returns>A task resolving, once every extraction has completed, to
	/// the collection of folders created by this process (at all depths), so callers can clean
	/// them up later.</returns>
	Task<ICollection<string>> ExtractArchives(string projectPath);
}
