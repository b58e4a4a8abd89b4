using System.Collections.Generic;

namespace Peldera.SourceResolver.Carthage.Cache
{
    /// <summary>
    /// Base dto structure for the object to be stored in the distributed cache.
    /// </summary>
    public sealed class CarthageCacheDto
    {
        /// <summary>
        /// Constructor for the dto with all the param attributes.
        /// </summary>
        /// <param name="contents">List of changed content attributes that contains only the path and file name.</param>
        /// <param name="rawContents">List of changed content attributes that contains the real content for each file.</param>
        public CarthageCacheDto(
                IEnumerable<RepositoryContentDto> contents,
                IDictionary<string, byte[]> rawContents)
        {
            // Both collections are kept by reference, not copied, so later changes by the caller
            // are visible in the stored object.
            Contents = contents;
            RawContents = rawContents;
        }
        
        /// <summary>
        /// List of changed content attributes that contains only the path and file name.
        /// </summary>
        public IEnumerable<RepositoryContentDto> Contents { get; }

        /// <summary>
        /// List of changed content attributes that contains the real content for each file.
        /// </summary>
        public IDictionary<string, byte[]> RawContents { get; }
    }
}
