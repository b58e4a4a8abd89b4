/*
 * Content selections for risk report exports; All is the zero value.
 */
namespace ScaAppClient.ServiceClients.ReportExporter.Enums
{
    public enum ReportContent
    {
        All,
        Packages,
        Vulnerabilities,
        Licenses,
    }
}
