using ImageResolver.Domain.Models;

namespace ImageResolver.Domain.ScaResolver;

/// <summary>
/// Request of a container scan from the resolver: the project folder, the files found in it and
/// the images given by the user.
/// </summary>
public class SourceCodeScanModel
{
    public Guid ScanId { get; set; }
    public string TenantId { get; set; }
    public string ProjectFolderPath { get; set; }
    public ICollection<string> Images { get; set; }
    public InputFilesToScan InputFilesToScan { get; set; }

    public override string ToString() =>
        $"ScanId: {ScanId}, TenantId: {TenantId}, ProjectFolderPath: {ProjectFolderPath}, Images: {string.Join(',', Images ?? new List<string>())}";
}
