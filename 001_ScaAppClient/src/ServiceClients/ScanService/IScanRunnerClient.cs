/*
 * Starts a scan for a project version from several inputs and returns a Guid. The inputs are
 * source resolver output, SAST results, container resolution, open manifest file streams and tags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ImageResolver.Domain;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace ScaAppClient.ServiceClients.ScanService
{
    public interface IScanRunnerClient
    {
        Task<Guid> StartScanAsync(
            SourceResolverResult sourceResolverResult,
            string sastResult,
            ContainerResolution containerResolution,
            Guid projectId,
            string version,
            IReadOnlyCollection<FileStream> manifestFiles,
            IEnumerable<string> tags);
    }
}
