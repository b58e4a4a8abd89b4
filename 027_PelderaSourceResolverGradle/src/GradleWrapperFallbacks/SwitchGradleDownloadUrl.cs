/*
 * Rewrites the distributionUrl line of the Gradle wrapper properties so the wrapper downloads from
 * the official Gradle distributions host. It either keeps the current archive file name or builds
 * one for a requested version.
 */
using System;
using System.Linq;
using Peldera.SourceResolver.Gradle.Models;

namespace Peldera.SourceResolver.Gradle.GradleWrapperFallbacks;

public sealed class SwitchGradleDownloadUrl : IFallback
{
    private readonly GradleWrapperUtil _util;

    private readonly string _projectRoot;

    private readonly string? _gradleVersion;

    public SwitchGradleDownloadUrl(GradleWrapperUtil util, string projectRoot, string? gradleVersion = null)
    {
        _util = util;
        _projectRoot = projectRoot;
        _gradleVersion = gradleVersion;
    }

    public void Apply()
    {
        // index is the line's position in gradle-wrapper.properties; it is passed back to
        // ReplaceLine so that only that line changes.
        var (line, index) = _util.GetDistributionUrlEntry(_projectRoot);
        string lastPart;
        if (string.IsNullOrEmpty(_gradleVersion))
        {
            // If no distributionUrl line exists, line is null and this throws.
            lastPart = line.Split("/").Last();
        }
        else
        {
            // Always the bin variant: a version value V gives gradle-V-bin.zip.
            lastPart = $"gradle-{_gradleVersion}-bin.zip";

        }

        // The backslash before the colon follows Java properties escaping, which reads \: back as
        // a plain colon.
        string replacement = @"distributionUrl=https\://services.gradle.org/distributions/" + lastPart;
        _util.ReplaceLine(_projectRoot, replacement, index);
    }
}
