using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.Distributed.Cache;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Carthage.Cache
{
    /// <summary>
    /// Wraps the distributed cache. Provider failures are logged as warnings and never thrown, so a
    /// cache outage shows up only as a miss or a lost write.
    /// </summary>
    public sealed class CarthageCacheHandler : ICarthageCacheHandler
    {
        private readonly IDistributedCacheProvider _cacheProvider;
        private readonly IExtendedLogger _logger;
        private readonly ICarthageCacheConfiguration _carthageCacheConfiguration;

        /// <summary>
        /// Constructor for the Carthage cache manager.
        /// </summary>
        /// <param name="cacheProvider">Provider to access the distributed cache.</param>
        /// <param name="logger">Basic logger for the operation outcome.</param>
        /// <param name="carthageCacheConfiguration">Configuration parameters to access the specified distributed cache.</param>
        public CarthageCacheHandler(IDistributedCacheProvider cacheProvider,
            IExtendedLogger logger,
            ICarthageCacheConfiguration carthageCacheConfiguration)
        {
            _cacheProvider = cacheProvider;
            _logger = logger;
            _carthageCacheConfiguration = carthageCacheConfiguration;
        }

        /// <summary>
        /// Method to retrieve an object from the distributed cache based on key param.
        /// </summary>
        /// <param name="cacheKey">Cache key to use for searching the object.</param>
        /// <returns>A <see cref="CarthageCacheDto"/> object. Returns null in no object is retrieved.</returns>
        private async Task<CarthageCacheDto> TryGetData(string cacheKey)
        {
            // Stays null when the provider throws, so callers cannot tell an error apart from a
            // miss.
            CarthageCacheDto dto = null;
            try
            {
                dto = await _cacheProvider.GetValue<CarthageCacheDto>(cacheKey);
            }
            catch (Exception e)
            {
                _logger.Warning(e.Message, e);
            }
            
            return dto;
        }

        /// <summary>
        /// Method to get an object using the provided params.
        /// </summary>
        /// <param name="id">Id of the repository.</param>
        /// <param name="release">Release tag name.</param>
        /// <returns>A <see cref="CarthageCacheDto"/> object. Returns null in no object is retrieved.</returns>
        public async Task<CarthageCacheDto> GetData(long id, string release)
        {
            // The key is the prefix, then id, then "_", then release; for example, with the
            // default prefix, id 42 and release "v1.0" give "CARTHAGE_DATA_42_v1.0". PutData must
            // build the key the same way.
            var cacheKey = _carthageCacheConfiguration.CarthageCacheKeyPrefix + id + "_" + release;
            
            var dto = await TryGetData(cacheKey);
            
            if (dto != null)
            {
                _logger.Debug($"Cache access (GET) for Carthage with cache key {cacheKey} was successful.");   
            }
            
            return dto;
        }

        /// <summary>
        /// Method to create an object to be store in the distributed provider using the params.
        /// </summary>
        /// <param name="id">Id of the repository.</param>
        /// <param name="release">Release tag name.</param>
        /// <param name="contents">List of objects conteining information on each file of the repository.</param>
        /// <param name="rawContents">List of objects conteining information on each file of the repository.</param>
        /// <returns>A void task.</returns>
        public async Task PutData(
            long id, 
            string release,
            IEnumerable<RepositoryContentDto> contents,
            IDictionary<string, byte[]> rawContents)
        {
            // Built before the key and before the try block; only the provider call is guarded.
            var carthageCacheDto = new CarthageCacheDto(contents, rawContents);

            var cacheKey = _carthageCacheConfiguration.CarthageCacheKeyPrefix + id + "_" + release;
            
            try
            {
                // The expiry is configured in milliseconds; the default of 604800000 is 7 days.
                var putResult = await _cacheProvider.PutValue(cacheKey, carthageCacheDto,
                    TimeSpan.FromMilliseconds(_carthageCacheConfiguration.CarthageCacheExpirationTime));

                // A false result is neither logged nor reported to the caller.
                if (putResult)
                {
                    _logger.Debug($"Cache access (PUT) for Carthage with cache key {cacheKey} was successful.");
                }
            }
            catch (Exception e)
            {
                _logger.Warning(e.Message, e);
            }
        }
    }
}
