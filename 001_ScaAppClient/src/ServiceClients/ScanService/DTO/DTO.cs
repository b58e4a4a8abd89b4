/*
 * Request and response shapes for the scan service. ScanCreationRequest, with its ScanProject and
 * CodeSource, is the body posted to create a scan. ScanResponse carries the new scan id,
 * UploadResponse the upload URL, and ScanStatusDto the status name that the risk-management client
 * parses into ScanStatusCode.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ScaAppClient.ServiceClients.ScanService.DTO;

public sealed class ScanResponse
{
    public Guid Id { get; set; }
}

public class UploadResponse
{
    public string Url { get; set; }
}

public class UploadLinkRequest
{
    public IEnumerable<UploadConfig> Config { get; set; }
}

public class UploadConfig
{
    public string Type { get; set; }

    public ConfigValue Value { get; set; }
}

public class ConfigValue
{
    public bool IncludeSourceCode { get; set; }
}

public sealed class ScanCreationRequest
{
    public ScanProject Project { get; set; }

    public IDictionary<string, string> Tags { get; set; }
}

public sealed class ScanProject
{
    public string Id { get; set; }

    public string Type { get; set; }

    public CodeSource Handler { get; set; }
}

public sealed class CodeSource
{
    public string Url { get; set; }
}

public sealed class CreateScanDto
{
    /// <summary>
    /// StringEnumConverter writes ScanOrigin as its member name instead of its number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public ScanOrigin ScanOrigin { get; set; }

    public Guid ProjectId { get; set; }
}

public sealed class ScanStatusDto
{
    public string Name { get; set; }

    public string Message { get; set; }
}
