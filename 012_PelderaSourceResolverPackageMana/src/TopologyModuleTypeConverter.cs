using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models.TopologyScan;
using System.Diagnostics.CodeAnalysis;

namespace Peldera.SourceResolver.PackageManagersDomain
{
    [ExcludeFromCodeCoverage]
    public static class TopologyModuleTypeConverter
    {
        /// <summary>
        /// Converts a <see cref="TopologyType"/> to <see cref="TopologyModuleType"/>
        /// </summary>
        /// <param name="value"><see cref="TopologyType"/> to be converted</param>
        /// <returns>The converted <see cref="TopologyModuleType"/>, or <see cref="TopologyModuleType.Unknown"/> if value is not defined</returns>
        public static TopologyModuleType TopologyTypeToTopologyModuleType(this TopologyType value) =>
            value == TopologyType.CSHARP
                ? TopologyModuleType.CSharp
                : TopologyModuleType.Unknown;
    }
}
