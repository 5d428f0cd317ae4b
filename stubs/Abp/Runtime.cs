// Stand-ins for ABP packages not served here (Volo.Abp.MultiTenancy, .Security, .Users, .Guids,
// .Timing, .Json, .Caching, .DistributedLocking, .EventBus, .Authorization): only the called members.
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.Extensions.Caching.Distributed;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Security.Claims;

namespace Volo.Abp.MultiTenancy
{
    public interface ICurrentTenant
    {
        Guid? Id { get; }
        IDisposable Change(Guid? id);
    }

    public class CurrentTenant : ICurrentTenant, ISingletonDependency
    {
        private readonly AsyncLocal<Guid?> _id = new();

        public Guid? Id => _id.Value;

        public IDisposable Change(Guid? id)
        {
            var parent = _id.Value;
            _id.Value = id;
            return new DisposeAction(() => _id.Value = parent);
        }
    }
}

namespace Volo.Abp.Security.Claims
{
    public interface ICurrentPrincipalAccessor
    {
        ClaimsPrincipal? Principal { get; }
        IDisposable Change(ClaimsPrincipal principal);
    }

    public class CurrentPrincipalAccessor : ICurrentPrincipalAccessor, ISingletonDependency
    {
        private readonly AsyncLocal<ClaimsPrincipal?> _principal = new();

        public ClaimsPrincipal? Principal => _principal.Value;

        public IDisposable Change(ClaimsPrincipal principal)
        {
            var parent = _principal.Value;
            _principal.Value = principal;
            return new DisposeAction(() => _principal.Value = parent);
        }
    }
}

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        Guid? Id { get; }
        string? UserName { get; }
    }

    public class CurrentUser(ICurrentPrincipalAccessor principalAccessor) : ICurrentUser, ITransientDependency
    {
        public Guid? Id => Guid.TryParse(principalAccessor.Principal?.FindFirst(ClaimTypes.NameIdentifier)?.Value, out var id) ? id : null;
        public string? UserName => principalAccessor.Principal?.FindFirst(ClaimTypes.Name)?.Value;
    }

    public static class CurrentUserExtensions
    {
        public static Guid GetId(this ICurrentUser currentUser) => currentUser.Id ?? throw new AbpException("The current user is not signed in.");
    }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    public class GuidGenerator : IGuidGenerator, ISingletonDependency
    {
        /// <summary>
        /// ABP's default generator makes sequential GUIDs laid out to suit the database; this one
        /// gives version 7 GUIDs instead.
        /// </summary>
        public Guid Create() => Guid.CreateVersion7();
    }
}

namespace Volo.Abp.Timing
{
    public interface IClock
    {
        DateTime Now { get; }
    }

    public class Clock : IClock, ISingletonDependency
    {
        public DateTime Now => DateTime.Now;
    }
}

namespace Volo.Abp.Json
{
    public interface IJsonSerializer
    {
        string Serialize(object? obj, bool camelCase = true);
    }

    public class AbpJsonSerializer : IJsonSerializer, ISingletonDependency
    {
        public string Serialize(object? obj, bool camelCase = true)
            => JsonSerializer.Serialize(obj, new JsonSerializerOptions { PropertyNamingPolicy = camelCase ? JsonNamingPolicy.CamelCase : null });
    }
}

namespace Volo.Abp.Caching
{
    public interface IDistributedCache<TCacheItem> where TCacheItem : class
    {
        Task<TCacheItem> GetOrAddAsync(string key, Func<Task<TCacheItem>> factory, Func<DistributedCacheEntryOptions>? optionsFactory = null);
    }

    // Items are JSON in Microsoft's IDistributedCache, keyed by item type and current tenant.
    public class DistributedCache<TCacheItem>(IDistributedCache cache, ICurrentTenant currentTenant) : IDistributedCache<TCacheItem> where TCacheItem : class
    {
        /// <summary>
        /// ABP's GetOrAddAsync locks around a miss; here two concurrent misses on one key both run
        /// the factory and both write the entry.
        /// </summary>
        public async Task<TCacheItem> GetOrAddAsync(string key, Func<Task<TCacheItem>> factory, Func<DistributedCacheEntryOptions>? optionsFactory = null)
        {
            var fullKey = $"t:{currentTenant.Id},n:{typeof(TCacheItem).FullName},k:{key}";
            var cached = await cache.GetStringAsync(fullKey);
            if (cached != null) return JsonSerializer.Deserialize<TCacheItem>(cached)!;
            var item = await factory();
            await cache.SetStringAsync(fullKey, JsonSerializer.Serialize(item), optionsFactory?.Invoke() ?? new DistributedCacheEntryOptions());
            return item;
        }
    }
}

namespace Volo.Abp.DistributedLocking
{
    public interface IAbpDistributedLockHandle : IAsyncDisposable
    {
    }

    public interface IAbpDistributedLock
    {
        Task<IAbpDistributedLockHandle?> TryAcquireAsync(string name, TimeSpan timeout = default);
    }

    // An in-process keyed lock: a name held by one caller gives the others null.
    public class AbpDistributedLock : IAbpDistributedLock, ISingletonDependency
    {
        private readonly ConcurrentDictionary<string, SemaphoreSlim> _locks = new();

        public async Task<IAbpDistributedLockHandle?> TryAcquireAsync(string name, TimeSpan timeout = default)
        {
            var semaphore = _locks.GetOrAdd(name, _ => new SemaphoreSlim(1, 1));
            return await semaphore.WaitAsync(timeout) ? new Handle(semaphore) : null;
        }

        private class Handle(SemaphoreSlim semaphore) : IAbpDistributedLockHandle
        {
            public ValueTask DisposeAsync()
            {
                semaphore.Release();
                return ValueTask.CompletedTask;
            }
        }
    }
}

namespace Volo.Abp.EventBus.Local
{
    public interface ILocalEventBus
    {
    }

    /// <summary>
    /// Has no members, unlike ABP's local event bus, which publishes events and subscribes
    /// handlers; DistributedEventBus below is empty in the same way.
    /// </summary>
    public class LocalEventBus : ILocalEventBus, ISingletonDependency
    {
    }
}

namespace Volo.Abp.EventBus.Distributed
{
    public interface IDistributedEventBus
    {
    }

    public class DistributedEventBus : IDistributedEventBus, ISingletonDependency
    {
    }
}

namespace Volo.Abp.Authorization
{
    public class AbpAuthorizationException(string message) : AbpException(message)
    {
    }
}
