/*
 * Records whether Gradle itself and the Gradle wrapper are installed.
 */
namespace Peldera.SourceResolver.Gradle.Models;

public sealed record GradleInstallationStatus(bool GradleInstalled, bool GradleWrapperInstalled);
