// Stand-in for nopCommerce's Nop.Core: written from the plugin's calls, not nopCommerce's own code.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Caching;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public interface IPagedList<T> : IList<T>
    {
        int PageIndex { get; }
        int PageSize { get; }
        int TotalCount { get; }
    }

    public class PagedList<T> : List<T>, IPagedList<T>
    {
        public PagedList(IList<T> items, int pageIndex, int pageSize, int totalCount)
        {
            AddRange(items);
            PageIndex = pageIndex;
            PageSize = pageSize;
            TotalCount = totalCount;
        }

        public int PageIndex { get; }
        public int PageSize { get; }
        public int TotalCount { get; }
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    /// <summary>One store; the admin works on the "all stores" scope (0).</summary>
    public class StoreContext(IRepository<Store> storeRepository) : IStoreContext
    {
        /// <summary>
        /// Always the store with the lowest Id, whatever the request's host. nopCommerce matches
        /// the request host against each store's Hosts and falls back to the first store only when
        /// none matches.
        /// </summary>
        public async Task<Store> GetCurrentStoreAsync() => await storeRepository.Table.OrderBy(s => s.Id).FirstOrDefaultAsync();

        /// <summary>
        /// Fixed at 0 whatever the stores. nopCommerce gives 0 only when fewer than two stores
        /// exist, and otherwise the store the admin picked in the store scope selector.
        /// </summary>
        public Task<int> GetActiveStoreScopeConfigurationAsync() => Task.FromResult(0);
    }

    public interface IWebHelper
    {
        string GetStoreLocation();
    }

    public class WebHelper(IHttpContextAccessor httpContextAccessor, IConfiguration configuration) : IWebHelper
    {
        public string GetStoreLocation()
        {
            var request = httpContextAccessor.HttpContext?.Request;
            return request is null
                ? NopConfiguration.StoreUrl(configuration)
                : $"{request.Scheme}://{request.Host}{request.PathBase}/";
        }
    }

    public interface IWorkContext
    {
        Task<Language> GetWorkingLanguageAsync();
    }

    /// <summary>The working language is the one chosen in the admin (cookie), else the first published one.</summary>
    public class WorkContext(IHttpContextAccessor httpContextAccessor, IRepository<Language> languageRepository) : IWorkContext
    {
        public const string LanguageCookie = "Nop.language";

        public async Task<Language> GetWorkingLanguageAsync()
        {
            var languages = await languageRepository.Table.Where(l => l.Published).OrderBy(l => l.DisplayOrder).ToListAsync();
            var chosen = httpContextAccessor.HttpContext?.Request.Cookies[LanguageCookie];
            return languages.FirstOrDefault(l => l.Id.ToString() == chosen) ?? languages.FirstOrDefault();
        }
    }

    /// <summary>The stand-in's settings: database connection string and the store's address.</summary>
    public static class NopConfiguration
    {
        public const string DefaultConnectionString = "Host=127.0.0.1;Port=5432;Database=nop_bominventory;Username=postgres;Password=postgres";

        public static string ConnectionString(IConfiguration configuration) =>
            configuration.GetConnectionString("Nop") ?? DefaultConnectionString;

        public static string StoreUrl(IConfiguration configuration) =>
            configuration["Store:Url"] ?? $"http://localhost:{configuration["Port"] ?? "5080"}/";
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey(string key)
    {
        public string Key { get; set; } = key;
        public int CacheTime { get; set; } = 60;
    }

    public interface IStaticCacheManager
    {
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
        Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);
    }

    /// <summary>In-memory cache; entries expire after their cache time in minutes.</summary>
    public class MemoryCacheManager : IStaticCacheManager
    {
        private readonly ConcurrentDictionary<string, (object Value, DateTime Expires)> _entries = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Parameters go to string.Format as they are, so an entity prints as its type name.
        /// nopCommerce first turns an entity into its Id, a list of ids or entities into a hash,
        /// and a decimal into invariant text.
        /// </summary>
        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) =>
            new(string.Format(cacheKey.Key, cacheKeyParameters)) { CacheTime = cacheKey.CacheTime };

        public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
        {
            if (_entries.TryGetValue(key.Key, out var entry) && entry.Expires > DateTime.UtcNow)
                return (T)entry.Value;

            var value = await acquire();
            if (value is not null && key.CacheTime > 0)
                _entries[key.Key] = (value, DateTime.UtcNow.AddMinutes(key.CacheTime));

            return value;
        }

        public Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
        {
            prefix = string.Format(prefix, prefixParameters);
            foreach (var key in _entries.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                _entries.TryRemove(key, out _);

            return Task.CompletedTask;
        }
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings
    {
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    /// <summary>Finds the classes of the loaded Nop assemblies: the host's and the plugins'.</summary>
    public static class TypeFinder
    {
        public static IEnumerable<Assembly> Assemblies => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic && a.GetName().Name!.StartsWith("Nop", StringComparison.Ordinal));

        public static IEnumerable<Type> FindClassesOfType(Type type) => Assemblies
            .SelectMany(a => a.GetTypes())
            .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && (type.IsAssignableFrom(t) ||
                type.IsGenericTypeDefinition && t.GetInterfaces().Concat(BaseTypes(t)).Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == type)));

        private static IEnumerable<Type> BaseTypes(Type type)
        {
            for (var t = type.BaseType; t is not null; t = t.BaseType)
                yield return t;
        }
    }
}

namespace System.Linq
{
    public static class AsyncIEnumerableExtensions
    {
        public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, Task<TResult>> selector)
        {
            foreach (var item in source)
                yield return await selector(item);
        }
    }
}
