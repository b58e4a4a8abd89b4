using System.IO.Abstractions;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract.Extractors;

/// <summary>
/// Extracts <c>.tgz</c>/<c>.gz</c> compressed tar archives with the gzip magic bytes
/// (0x1F 0x8B) into the destination folder.
/// </summary>
public sealed class GzFileExtractor(IFileSystem fileSystem) : BaseFileExtractor(fileSystem)
{
	private readonly IFileSystem _fileSystem = fileSystem;

	/// <summary>
	/// Opens <paramref name="archivePath"/> as a gzipped tar archive and extracts every entry
	/// under <paramref name="extractedFolderPath"/> without applying the optional filter.
	/// The <paramref name="filter"/> parameter is ignored for archives that have no regex selection support.
	/// </summary>
	/// <param name="archivePath">Absolute path to the <c>.tgz</c>/<c>.tar.gz</c> archive.</param>
	/// <param name="extractedFolderPath">Absolute path to the destination folder (created by the extractor).</param>
	/// <param name="filter">Ignored; gzip/tar extraction has no regex entry filter.</param>
	public override void Extract(string archivePath, string extractedFolderPath, string? filter = null)
	{
		using TarArchive tarArchive = TarArchive.CreateInputTarArchive(new GZipInputStream(_fileSystem.File.OpenRead(archivePath)), Encoding.UTF8);
		tarArchive.ExtractContents(extractedFolderPath);
	}

	/// <summary>
	/// Validates that the first two bytes of the stream match the gzip magic number 0x1F 0x8B.
	/// </summary>
	protected override bool ValidateMagicBytes(int read, byte[] buffer)
		=> read >= 2 && buffer[0] == 0x1f && buffer[1] == 0x8b;
}
