/*
 * Starts a scan on the scan service under ServerUrl plus /api in three steps that StartScanAsync
 * runs in order. GetUploadUrl posts to uploads to obtain an upload URL. UploadResults builds a zip
 * in memory of the source-resolver result, the SAST result, the optional container result and the
 * manifest files, and PUTs it to that URL. A final POST to scans creates the scan for the project
 * and returns its id; each step builds its own rest client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using ImageResolver.Domain;
using Peldera.SourceResolver.Infrastructure.Json;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.Infra;
using Peldera.Logging.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.MicroserviceCommunication.ApiClient;
using RestSharp;
using ScaAppClient.Extensions;
using ScaAppClient.ServiceClients.ScanService.DTO;


namespace ScaAppClient.ServiceClients.ScanService;

public sealed class ScanRunnerClient : IScanRunnerClient
{
    private readonly IRestClientService _restClientService;
    private readonly ICustomConverter _customConverter;
    private readonly IExtendedLogger _logger;
    private readonly string _baseUrl;

    public ScanRunnerClient(
        IScaAppClientConfiguration clientConfiguration,
        IRestClientService restClientService,
        ICustomConverter customConverter,
        IExtendedLogger logger)
    {
        _logger = logger;
        _customConverter = customConverter;
        _restClientService = restClientService;
        _baseUrl = clientConfiguration.ServerUrl + "/api";
    }

    public async Task<Guid> StartScanAsync(
        SourceResolverResult sourceResolverResult,
        string sastResult,
        ContainerResolution containerResolution,
        Guid projectId,
        string version,
        IReadOnlyCollection<FileStream> manifestFiles,
        IEnumerable<string> tags)
    {
        var uploadUrl = await GetUploadUrl(version);

        await UploadResults(sourceResolverResult, sastResult, containerResolution, uploadUrl, manifestFiles);

        // The scan request below points Handler.Url at the upload URL cut at its first '?', so a
        // URL a?b=c is recorded as a.
        var client = await _restClientService.CreateRestClient();

        // Tags arrive as "key=value" or "key:value" strings, split at the first separator; for
        // "env=prod" the key is "env" and the value is "prod". A tag without a separator gets an
        // empty value, a repeated key keeps its last value, and a null tag list leaves Tags null.
        var newScanRequest = new ScanCreationRequest
        {
            Project = new ScanProject
            {
                Id = projectId.ToString(),
                Type = "rm-project",
                Handler = new CodeSource
                {
                    Url = uploadUrl.Split('?')[0]
                }
            },
            Tags = tags?.Select(t => t.Split(new[] { '=', ':' }, 2)).GroupBy(p => p[0])
                .ToDictionary(g => g.Key, g => g.Last().Length > 1 ? g.Last()[1] : string.Empty)
        };

        var request = new RestRequest("scans");
        request.AddHeader("Content-Type", "application/json");
        request.AddJsonBody(newScanRequest);

        var scanResponse = await client.Post<ScanResponse>(_baseUrl, request);
        return scanResponse.Id;
    }

    private async Task<string> GetUploadUrl(string version)
    {
        var client = await _restClientService.CreateRestClient();

        var request = new RestRequest("uploads");
        request.AddHeader("Content-Type", "application/json");
        // The version passed to StartScanAsync is sent only in this header.
        request.AddHeader("CX-SCA-CLI-VERSION", version);

        var uploadLinkResponse = await client.Post<UploadResponse>(_baseUrl, request);

        return uploadLinkResponse.Url;
    }

    private async Task UploadResults(
        SourceResolverResult sourceResolverResult,
        string sastResult,
        ContainerResolution containerResolution,
        string url,
        IReadOnlyCollection<FileStream> manifestFiles)
    {
        var fileByteArray = await CreateZipFile(sourceResolverResult, sastResult, containerResolution, manifestFiles);
        var client = await _restClientService.CreateRestClient();

        // The zip bytes form the raw request body, added as a parameter with an empty name.
        await client.Put(_baseUrl, url,
            request => request.AddParameter(string.Empty, fileByteArray, ParameterType.RequestBody));
    }

    private async Task<byte[]> CreateZipFile(
        SourceResolverResult sourceResolverResult,
        string sastResult,
        ContainerResolution containerResolution,
        IReadOnlyCollection<FileStream> manifestFiles)
    {
        using var memoryStream = new MemoryStream();
        // leaveOpen is true so memoryStream outlives the archive. The archive must be disposed at
        // the end of this block before ToArray runs, because ZipArchive writes its central
        // directory on dispose.
        using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
        {
            // Entry names are fixed. The resolver and SAST entries are always created, while the
            // container entry is added only for a non-null containerResolution.
            var resolverFileEntry = archive.CreateEntry(".dormevia-results.json", CompressionLevel.Optimal);
            await _customConverter.SerializeToStream(sourceResolverResult, resolverFileEntry.Open());

            await archive.CreateEntry(".dormevia-sast-results.json", CompressionLevel.Optimal).Open()
                .WriteStringToStream(_logger, sastResult);

            if (containerResolution is not null)
            {
                var containerResolutionEntry = archive.CreateEntry(".dormevia-container-results.json", CompressionLevel.Optimal);
                await _customConverter.SerializeToStream(containerResolution, containerResolutionEntry.Open());
            }

            foreach (var manifestFile in manifestFiles.EmptyIfNull())
            {
                // Each manifest is stored under its path relative to the scan root; for example,
                // ScanPath /src and file /src/app/package.json give the entry app/package.json.
                var entryPath = Path.GetRelativePath(sourceResolverResult.ScanMetadata.ScanPath, manifestFile.Name);
                var manifestZipEntry = archive.CreateEntry(entryPath, CompressionLevel.Optimal);

                await using var manifestEntryStream = manifestZipEntry.Open();
                // CopyToAsync copies from each file stream's current position to its end.
                await manifestFile.CopyToAsync(manifestEntryStream);
            }
        }

        return memoryStream.ToArray();
    }
}
