/*
 * Report kinds; the member name becomes part of report file names.
 */
namespace ScaAppClient.ServiceClients.ReportExporter.Enums
{
    public enum ReportType
    {
        None,
        Risk,
        CycloneDx
    }
}
