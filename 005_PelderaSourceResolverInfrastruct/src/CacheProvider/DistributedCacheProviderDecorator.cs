/*
 * Wraps an optional distributed cache provider and forwards each call to it. When no provider was
 * given, reads complete with default(T) and writes and removals complete with false, so callers
 * never need a null check.
 */
using System;
using System.Threading.Tasks;
using Peldera.Distributed.Cache;

namespace Peldera.SourceResolver.Infrastructure.CacheProvider
{
    public sealed class DistributedCacheProviderDecorator : IDistributedCacheProvider
    {
        private readonly IDistributedCacheProvider _cacheProvider;

        /// <summary>
        /// The parameterless constructor builds a decorator with no inner provider, so every call
        /// takes the fallback branch.
        /// </summary>
        public DistributedCacheProviderDecorator()
            : this(null) { }

        public DistributedCacheProviderDecorator(IDistributedCacheProvider cacheProvider)
        {
            _cacheProvider = cacheProvider;
        }

        public Task<T> GetValue<T>(string key, TimeSpan? keyExpirationTime = null)
        {
            return _cacheProvider != null
                ? _cacheProvider.GetValue<T>(key, keyExpirationTime)
                : Task.FromResult(default(T));
        }

        public Task<bool> PutValue<T>(string key, T value, TimeSpan keyExpirationTime)
        {
            return _cacheProvider != null
                ? _cacheProvider.PutValue(key, value, keyExpirationTime)
                : Task.FromResult(false);
        }

        public Task<bool> RemoveKey(string key)
        {
            return _cacheProvider != null
                ? _cacheProvider.RemoveKey(key)
                : Task.FromResult(false);
        }
    }
}
