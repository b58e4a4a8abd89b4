using System.Collections.Generic;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Carthage.Cache
{
    /// <summary>
    /// Cache keyed by repository id and release tag; implementations are expected to return null on
    /// a miss.
    /// </summary>
    public interface ICarthageCacheHandler
    {
        /// <summary>
        /// Method to get an object using the provided params.
        /// </summary>
        /// <param name="id">Id of the repository.</param>
        /// <param name="release">Release tag name.</param>
        /// <returns>A <see cref="CarthageCacheDto"/> object. Returns null in no object is retrieved.</returns>
        Task<CarthageCacheDto> GetData(long id, string release);
        
        /// <summary>
        /// Method to create an object to be store in the distributed provider using the params.
        /// </summary>
        /// <param name="id">Id of the repository.</param>
        /// <param name="release">Release tag name.</param>
        /// <param name="contents">List of objects conteining information on each file of the repository.</param>
        /// <param name="rawContents">List of objects conteining information on each file of the repository.</param>
        /// <returns>A void task.</returns>
        Task PutData(
            long id, 
            string release,
            IEnumerable<RepositoryContentDto> contents,
            IDictionary<string, byte[]> rawContents);
    }
}
