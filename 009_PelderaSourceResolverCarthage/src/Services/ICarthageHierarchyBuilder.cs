/*
 * Asynchronous contract that takes a dependency resolution service and Carthage project file
 * contents to build a dependency hierarchy.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Carthage.Services
{
    public interface ICarthageHierarchyBuilder
    {
        Task HierarchyBuilder(IDependencyResolutionService dependencyResolution, CarthageProjectFilesContent projectFilesContent);
    }
}
