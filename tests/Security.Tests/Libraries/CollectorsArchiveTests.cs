/*
 * Builds zip, tar, tar.gz, gz, zst, 7z and deb inputs in memory from the two-entry Files table,
 * and writes them to disk when a call needs a path. It checks that ArchiveFormatConverter extracts
 * each one under a per-test temporary folder, and that the zip and tar readers list and read the
 * same entries. AssertExtracted is the shared check: every Files entry must appear under the
 * returned folder with its text. The 7z and deb inputs are assembled byte by byte, and the last
 * test feeds plain text to the recognisers and extractors to see them refuse it.
 */
using System.Formats.Tar;
using System.IO.Compression;
using System.Text;
using Peldera.Collectors.Converters;
using Peldera.Collectors.Extensions;
using Peldera.Collectors.Handlers;
using Xunit;
using TarReader = Peldera.Collectors.Handlers.TarReader;
using ZipArchive = System.IO.Compression.ZipArchive;

namespace Security.Tests.Libraries;

/// <summary>
/// 004 archive handling: every archive is made here, in memory, then extracted by the part.
/// </summary>
public sealed class CollectorsArchiveTests : IDisposable
{
    /// <summary>
    /// A fresh temporary folder for each test, since xUnit builds a new instance of the class per
    /// test; Dispose deletes it recursively together with everything extracted into it.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("h004-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// Two entries, one in a subfolder, so every extraction must also create nested directories;
    /// the values are the texts the extracted files must contain.
    /// </summary>
    private static readonly Dictionary<string, string> Files = new()
    {
        ["a.txt"] = "alpha", ["docs/b.txt"] = "beta"
    };

    private static byte[] MakeZip()
    {
        var stream = new MemoryStream();
        // leaveOpen keeps the memory stream usable after the archive is disposed; the central
        // directory is written on dispose, so ToArray has to come after the using block.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            foreach (var (name, text) in Files)
            {
                using var entry = zip.CreateEntry(name).Open();
                entry.Write(Encoding.UTF8.GetBytes(text));
            }
        return stream.ToArray();
    }

    private static byte[] MakeTar()
    {
        var stream = new MemoryStream();
        using (var writer = new TarWriter(stream, TarEntryFormat.Ustar, true))
            foreach (var (name, text) in Files)
                writer.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, name)
                    { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(text)) });
        return stream.ToArray();
    }

    private static byte[] Gzip(byte[] content)
    {
        var stream = new MemoryStream();
        using (var gzip = new GZipStream(stream, CompressionMode.Compress, true))
            gzip.Write(content);
        return stream.ToArray();
    }

    private static void AssertExtracted(string folder)
    {
        foreach (var (name, text) in Files)
            Assert.Equal(text, File.ReadAllText(Path.Combine(folder, name)));
    }

    private string WriteFile(string name, byte[] content)
    {
        string path = Path.Combine(_root, name);
        File.WriteAllBytes(path, content);
        return path;
    }

    [Fact]
    public async Task ExtractsZipIntoANewFolderAndReadsItWithZipReader()
    {
        byte[] zip = MakeZip();
        Assert.True(zip.IsZip());

        // ExtractZip returns the folder it made under _root; the same bytes are then opened a
        // second time by ZipReader.
        AssertExtracted(ArchiveFormatConverter.ExtractZip(new MemoryStream(zip), _root));

        using IArchiveReader reader = new ZipReader(new MemoryStream(zip));
        Assert.Equal(new[] { "a.txt", "docs/b.txt" }, reader.GetFilePaths().OrderBy(p => p));
        Assert.Equal(new[] { "docs/b.txt" }, reader.GetFilePathsByPattern(@"^docs/"));
        Assert.Equal("beta", (await reader.ReadFileAsStringAsync("docs/b.txt")).Value);
        Assert.False(reader.ReadFileAsStream("missing.txt").HasValue);
    }

    [Fact]
    public void ExtractsTarAndTarGzAndReadsTarEntries()
    {
        byte[] tar = MakeTar();
        AssertExtracted(ArchiveFormatConverter.ExtractTar(WriteFile("x.tar", tar), _root, "/tar"));

        byte[] tarGz = Gzip(tar);
        Assert.True(tarGz.IsTarGz());
        AssertExtracted(ArchiveFormatConverter.ExtractTarGz(new MemoryStream(tarGz), _root));

        // gzFormat makes the reader undo the gzip layer itself; the predicate sees each entry
        // name, and the single match comes back as a pair whose second item is the entry's stream.
        using var reader = new TarReader(new MemoryStream(tarGz), gzFormat: true);
        var matched = reader.ReadMatchedFilesAsStream(name => name.EndsWith("b.txt"));
        Assert.Equal("beta", new StreamReader(Assert.Single(matched).Item2).ReadToEnd());
    }

    [Fact]
    public void ExtractsGz()
    {
        string path = ArchiveFormatConverter.ExtractGz(new MemoryStream(Gzip(Encoding.UTF8.GetBytes("plain"))), _root, "out.txt");
        Assert.Equal("plain", File.ReadAllText(path));
        // A target name that climbs out of the root folder with .. is refused with
        // ArgumentException instead of being written.
        Assert.Throws<ArgumentException>(() =>
            ArchiveFormatConverter.ExtractGz(new MemoryStream(Gzip(new byte[1])), _root, "../escape.txt"));
    }

    [Fact]
    public async Task ExtractsZst()
    {
        byte[] tar = MakeTar();
        var compressed = new MemoryStream();
        using (var zstd = new ZstdSharp.CompressionStream(compressed, leaveOpen: true))
            zstd.Write(tar);

        string tarPath = await ArchiveFormatConverter.ExtractZstAsync(WriteFile("x.tar.zst", compressed.ToArray()), _root, "/x.tar");
        Assert.Equal(tar, File.ReadAllBytes(tarPath));
    }

    [Fact]
    public void Extracts7z()
    {
        // The hand-made 7z archive goes through the same call as the deb test, which must return a
        // folder holding both Files entries.
        string folder = ArchiveFormatConverter.ExctractDebFiles(WriteFile("x.7z", SevenZipCopyArchive(Files)), _root, "/7z");
        AssertExtracted(folder);
    }

    [Fact]
    public void ExtractsDebMembers()
    {
        var members = new Dictionary<string, byte[]>
        {
            ["debian-binary"] = Encoding.ASCII.GetBytes("2.0\n"),
            ["control.tar.gz"] = Gzip(MakeTar()),
            ["data.tar.gz"] = Gzip(MakeTar())
        };
        var deb = new MemoryStream();
        deb.Write(Encoding.ASCII.GetBytes("!<arch>\n"));
        foreach (var (name, content) in members)
        {
            // Each ar member header is 60 bytes of left-aligned ASCII fields: name 16, time 12,
            // owner 6, group 6, mode 8, size 10, then the two-byte terminator; for debian-binary
            // the size field holds 4.
            deb.Write(Encoding.ASCII.GetBytes($"{name,-16}{0,-12}{0,-6}{0,-6}{"100644",-8}{content.Length,-10}`\n"));
            deb.Write(content);
            // Member data is padded to an even length with a newline; debian-binary, at 4 bytes,
            // needs none, while an odd-length gzip gets one.
            if (content.Length % 2 == 1) deb.WriteByte((byte)'\n');
        }

        string folder = ArchiveFormatConverter.ExctractDebFiles(WriteFile("x.deb", deb.ToArray()), _root, "/deb");
        foreach (var (name, content) in members)
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(folder, name)));
        AssertExtracted(ArchiveFormatConverter.ExtractTarGz(File.OpenRead(Path.Combine(folder, "data.tar.gz")), _root));
    }

    [Fact]
    public void ZipsAFolderAndHashesQueries()
    {
        string source = Directory.CreateDirectory(Path.Combine(_root, "src")).FullName;
        File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
        string zipPath = Path.Combine(_root, "out.zip");
        ArchiveFormatConverter.ArchiveDirectoryToStream(source, zipPath);
        AssertExtractedSingle(ArchiveFormatConverter.ExtractZip(File.OpenRead(zipPath), _root));

        // SHA-1 of "?a=1" as lower-case hex; an empty query gives no hash.
        Assert.Equal(Convert.ToHexStringLower(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes("?a=1"))),
            new Uri("https://x.org/p?a=1").GetQuerySha1());
        Assert.Equal(string.Empty, new Uri("https://x.org/p").GetQuerySha1());
    }

    private static void AssertExtractedSingle(string folder) =>
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(folder, "a.txt")));

    [Fact]
    public void ANonArchiveIsRecognisedAndRefused()
    {
        byte[] text = Encoding.UTF8.GetBytes("just some text, not an archive");
        Assert.False(text.IsZip());
        Assert.False(text.IsTarGz());

        Assert.Throws<InvalidDataException>(() => ArchiveFormatConverter.ExtractZip(new MemoryStream(text), _root));
        Assert.ThrowsAny<Exception>(() => ArchiveFormatConverter.ExtractTarGz(new MemoryStream(text), _root));
        Assert.ThrowsAny<Exception>(() => ArchiveFormatConverter.ExctractDebFiles(WriteFile("plain.deb", text), _root, "/deb"));
    }

    /// <summary>
    /// A 7z archive with one uncompressed ("Copy" coder) folder per file, written by hand.
    /// </summary>
    private static byte[] SevenZipCopyArchive(Dictionary<string, string> files)
    {
        // The packed data is the file texts back to back, in dictionary order, so each folder's
        // pack stream is exactly one text; header gathers the property records written after it.
        var packed = new MemoryStream();
        var header = new MemoryStream();
        var contents = files.Values.Select(Encoding.UTF8.GetBytes).ToList();
        contents.ForEach(c => packed.Write(c));

        // Writes a 7z variable-length number: a value below 0x80 takes one byte, otherwise a
        // marker byte carrying the high bits is followed by the low byte, so 300 becomes 0x81,
        // 0x2C; only the small counts and sizes of this archive pass through it.
        void Number(long value)
        {
            if (value < 0x80) header.WriteByte((byte)value);
            else { header.WriteByte((byte)(0x80 | (value >> 8))); header.WriteByte((byte)value); }
        }

        header.WriteByte(0x01); // Header
        header.WriteByte(0x04); // MainStreamsInfo
        header.WriteByte(0x06); Number(0); Number(files.Count); // PackInfo
        header.WriteByte(0x09); contents.ForEach(c => Number(c.Length)); header.WriteByte(0x00);
        header.WriteByte(0x07); header.WriteByte(0x0B); Number(files.Count); header.WriteByte(0x00); // UnPackInfo
        contents.ForEach(_ => { Number(1); header.WriteByte(0x01); header.WriteByte(0x00); }); // one Copy coder
        header.WriteByte(0x0C); contents.ForEach(c => Number(c.Length)); header.WriteByte(0x00);
        header.WriteByte(0x08); header.WriteByte(0x00); // SubStreamsInfo: one stream per folder
        header.WriteByte(0x00);
        header.WriteByte(0x05); Number(files.Count); // FilesInfo
        // Names are UTF-16 little-endian, each ending in a zero character; the size written is one
        // larger because it also counts the flag byte that precedes the names.
        byte[] names = files.Keys.SelectMany(n => Encoding.Unicode.GetBytes(n + "\0")).ToArray();
        header.WriteByte(0x11); Number(names.Length + 1); header.WriteByte(0x00); header.Write(names);
        header.WriteByte(0x00);
        header.WriteByte(0x00);

        // The 20-byte start header locates the header: its offset is the packed length because the
        // header follows straight after the packed data, then come its size and its CRC.
        byte[] headerBytes = header.ToArray();
        var startHeader = new byte[20];
        BitConverter.GetBytes((long)packed.Length).CopyTo(startHeader, 0);
        BitConverter.GetBytes((long)headerBytes.Length).CopyTo(startHeader, 8);
        BitConverter.GetBytes(Crc32(headerBytes)).CopyTo(startHeader, 16);

        var archive = new MemoryStream();
        archive.Write(new byte[] { (byte)'7', (byte)'z', 0xBC, 0xAF, 0x27, 0x1C, 0, 4 });
        archive.Write(BitConverter.GetBytes(Crc32(startHeader)));
        archive.Write(startHeader);
        archive.Write(packed.ToArray());
        archive.Write(headerBytes);
        return archive.ToArray();
    }

    /// <summary>
    /// Bit-at-a-time reflected CRC-32 that starts from all ones and complements at the end; the
    /// mask -(crc &amp; 1) is either all ones or zero, so the polynomial is applied only when the
    /// low bit is set.
    /// </summary>
    private static uint Crc32(byte[] data)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte b in data)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
                crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
        }
        return ~crc;
    }
}
