/*
 * Export formats; ReportFileSystemHelper maps Csv to a zip file extension.
 */
namespace ScaAppClient.ServiceClients.ReportExporter.Enums
{
    public enum ReportExtension
    {
        Json,
        Xml,
        Csv,
        Pdf
    }
}
