/*
 * Immutable holder for a project folder, its chosen Cartfile text, which may be null, and whether
 * that text came from Cartfile.private.
 */
namespace Peldera.SourceResolver.Carthage.Services;

public sealed class CarthageProjectFilesContent
{
    public string ProjectPath { get;  }
    public string? CartfileContent { get;  }
    public bool IsPrivate { get; }
    
    public CarthageProjectFilesContent(string projectPath, string? cartfileContent, bool isPrivate)
    {
        ProjectPath = projectPath;
        CartfileContent = cartfileContent;
        IsPrivate = isPrivate;
    }
}
