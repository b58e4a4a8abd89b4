/*
 * Contract for a fallback action run through a parameterless Apply.
 */
namespace Peldera.SourceResolver.Gradle.GradleWrapperFallbacks;

public interface IFallback
{
    void Apply();
}
