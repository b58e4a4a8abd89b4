/*
 * Wraps the risk-management REST service under ServerUrl plus /risk-management. The read methods
 * build a rest client with error logs turned off, GET a path relative to _baseUrl and map the JSON
 * answer to a DTO. Both export methods GET risk-reports/{scanId}/export with query parameters and
 * look up the expected content type for the extension in _contentTypes. They accept only a 200
 * answer with exactly that type and copy its raw bytes into a MemoryStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.MicroserviceCommunication.ApiClient;
using RestSharp;
using ScaAppClient.ServiceClients.ReportExporter.Enums;
using ScaAppClient.ServiceClients.ReportExporter.Exceptions;
using ScaAppClient.ServiceClients.RiskReport.DTO;
using ScaAppClient.ServiceClients.ScanService.DTO;

namespace ScaAppClient.ServiceClients.RiskReport;

public sealed class RiskManagementServiceClient : IRiskManagementServiceClient
{
    /// <summary>
    /// Expected response content type per export extension; Csv is checked against application/zip.
    /// An extension absent from this map makes both export methods throw before any request is
    /// sent.
    /// </summary>
    private readonly Dictionary<ReportExtension, string> _contentTypes = new()
    {
        { ReportExtension.Json, "application/json" },
        { ReportExtension.Xml, "text/xml" },
        { ReportExtension.Csv, "application/zip" },
        { ReportExtension.Pdf, "application/pdf" }
    };

    private readonly IRestClientService _restClientService;
    private readonly IExtendedLogger _logger;
    private readonly string _baseUrl;

    public RiskManagementServiceClient(IScaAppClientConfiguration clientConfiguration, IRestClientService restClientService,
        IExtendedLogger logger)
    {
        _logger = logger;
        _baseUrl = clientConfiguration.ServerUrl + "/risk-management";
        _restClientService = restClientService;
    }

    public async Task<RiskReportSummaryDto> GetRiskReportSummaryAsync(Guid riskReportId)
    {
        var client = (await _restClientService.CreateRestClient())
            .WithoutErrorLogs();

        // Exceptions from the call are not caught here and reach the caller.
        return await client.Get<RiskReportSummaryDto>(_baseUrl, $"riskReports/{riskReportId}/summary");
    }
    
    public async Task<ContainerVulnerabilitiesCount> GetContainerVulnerabilitiesCountersAsync(Guid riskReportId)
    {
        try
        {
            // Unlike the other reads, this one logs failures with the report id and returns null
            // instead of throwing.
            var client = (await _restClientService.CreateRestClient()).WithoutErrorLogs();
            return await client.Get<ContainerVulnerabilitiesCount>(_baseUrl, $"containersCounters/vulnerabilities/{riskReportId}");
        }
        catch (Exception ex)
        {
            _logger.Error("Could not get container vulnerabilities counters",ex, new { riskReportId });
            return null;
        }
    }

    public async Task<IReadOnlyCollection<RiskReportWarningDto>> GetRiskReportWarningsAsync(Guid riskReportId)
    {
        var client = (await _restClientService.CreateRestClient())
            .WithoutErrorLogs();

        return await client.Get<List<RiskReportWarningDto>>(_baseUrl, $"riskReports/{riskReportId}/warnings");
    }

    public async Task<ScanStatusCode> GetScanStatusAsync(Guid scanId)
    {
        var client = (await _restClientService.CreateRestClient()).WithoutErrorLogs();
        var scanStatusResponse = await client.Get<ScanStatusDto>(_baseUrl, $"scans/{scanId}/status");
        // Name is parsed case-sensitively into ScanStatusCode. If parsing fails, including for a
        // null Name, the result is ScanStatusCode.Unknown.
        return Enum.TryParse(scanStatusResponse.Name, out ScanStatusCode result)
            ? result
            : ScanStatusCode.Unknown;
    }

    public async Task<MemoryStream> ExportRiskReportAsync(
        Guid scanId,
        ICollection<ReportContent> reportContents,
        ReportExtension reportExtension)
    {
        var restRequest = new RestRequest($"risk-reports/{scanId}/export");
        // Enum names are sent as they are, so ReportExtension.Pdf becomes format=Pdf. Each report
        // content adds another dataType[] value, so two contents give two repeated dataType[]
        // parameters.
        restRequest.AddQueryParameter("format", reportExtension.ToString());

        foreach (var reportContent in reportContents)
        {
            restRequest.AddQueryParameter("dataType[]", reportContent.ToString());
        }

        var client = await _restClientService.CreateHttpClient(_baseUrl);
        // The returned bool is ignored: a missing key leaves expectedContentType null, which the
        // next check rejects.
        _contentTypes.TryGetValue(reportExtension, out var expectedContentType);

        if (string.IsNullOrEmpty(expectedContentType))
        {
            throw new ReportExporterException($"{reportExtension} does not have a content type defined");
        }

        var response = await client.ExecuteGetAsync(restRequest);

        // Only 200 counts as success; any other status throws a plain Exception carrying the
        // client's error message.
        if (response.StatusCode != HttpStatusCode.OK)
        {
            throw new Exception(response.ErrorMessage);
        }

        var responseContentType = response.ContentType;
        // This is an exact string match against the mapped value, so the response header must
        // equal it character for character.
        if (responseContentType != expectedContentType)
        {
            throw new ReportExporterException(
                $"{responseContentType} does not match {reportExtension} expected content type {expectedContentType}");
        }

        // After the write, the stream's position is at its end, so a caller must rewind it before
        // reading.
        var stream = new MemoryStream();
        await stream.WriteAsync(response.RawBytes);

        return stream;
    }

    public async Task<MemoryStream> ExportSbomReportAsync(
        Guid scanId,
        ReportType reportType,
        ReportExtension reportExtension)
    {
        var restRequest = new RestRequest($"risk-reports/{scanId}/export");
        // The format joins the two enum names with no separator; for example, a report type named
        // T with ReportExtension.Xml gives TXml. No dataType[] parameters are added, and the
        // content-type check still goes by the extension alone.
        restRequest.AddQueryParameter("format", $"{reportType}{reportExtension}");

        var client = await _restClientService.CreateHttpClient(_baseUrl);
        _contentTypes.TryGetValue(reportExtension, out var expectedContentType);

        if (string.IsNullOrEmpty(expectedContentType))
        {
            throw new ReportExporterException($"{reportExtension} does not have a content type defined");
        }

        var response = await client.ExecuteGetAsync(restRequest);

        if (response.StatusCode != HttpStatusCode.OK)
        {
            throw new Exception(response.ErrorMessage);
        }

        var responseContentType = response.ContentType;
        if (responseContentType != expectedContentType)
        {
            throw new ReportExporterException(
                $"{responseContentType} does not match {reportExtension} expected content type {expectedContentType}");
        }

        var stream = new MemoryStream();
        await stream.WriteAsync(response.RawBytes);

        return stream;
    }
}
