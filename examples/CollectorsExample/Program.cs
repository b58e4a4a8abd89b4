// 004 Peldera.Collectors: makes a zip and a tar.gz in memory, extracts both with ArchiveFormatConverter
// and prints what came out.
using System.Formats.Tar;
using System.IO.Compression;
using System.Text;
using Peldera.Collectors.Converters;
using Peldera.Collectors.Extensions;

// The same two files, one of them in a subfolder, are written into an in-memory zip and into a
// gzip-compressed Ustar tar. The signature checks run on byte copies of each stream. Both streams
// are then rewound and handed to ArchiveFormatConverter, and both extractions target one temporary
// work folder. Each call returns a folder path whose files are listed. The work folder is deleted
// recursively at the end.
var files = new Dictionary<string, string> { ["readme.txt"] = "hello", ["src/main.py"] = "print('hi')" };
string work = Directory.CreateTempSubdirectory("collectors-example-").FullName;

var zip = new MemoryStream();
// leaveOpen keeps the MemoryStream usable after the archive is disposed, and the zip's central
// directory is written only on that disposal, so the signature check comes after this block.
using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
    foreach (var (name, text) in files)
    {
        using var entry = archive.CreateEntry(name).Open();
        entry.Write(Encoding.UTF8.GetBytes(text));
    }

var tarGz = new MemoryStream();
// The TarWriter is disposed before the GZipStream, so the tar ends before gzip writes its trailer;
// leaveOpen keeps tarGz readable afterwards.
using (var gzip = new GZipStream(tarGz, CompressionMode.Compress, leaveOpen: true))
using (var tar = new TarWriter(gzip, TarEntryFormat.Ustar))
    foreach (var (name, text) in files)
        tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(text)) });

Console.WriteLine($"zip signature: {zip.ToArray().IsZip()}, tar.gz signature: {tarGz.ToArray().IsTarGz()}");
// Writing left both streams at their end, and extraction reads from the current position.
zip.Position = tarGz.Position = 0;

foreach (var (kind, folder) in new[]
         {
             ("zip", ArchiveFormatConverter.ExtractZip(zip, work)),
             ("tar.gz", ArchiveFormatConverter.ExtractTarGz(tarGz, work))
         })
{
    Console.WriteLine($"{kind} -> {folder}");
    // AllDirectories is needed because "src/main.py" lands in a subfolder; sorting makes the
    // printed order independent of the file system.
    foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Order())
        Console.WriteLine($"  {Path.GetRelativePath(folder, file)}: {File.ReadAllText(file)}");
}

Directory.Delete(work, recursive: true);
