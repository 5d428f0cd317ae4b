// Stand-in for ABP's Volo.Abp.Ddd.Application and Volo.Abp.Ddd.Application.Contracts (not served
// here): DTO bases, ApplicationService and CrudAppService, with only the members this project calls.
using System.Linq.Dynamic.Core;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Auditing;
using Volo.Abp.Authorization;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Guids;
using Volo.Abp.Linq;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Security.Claims;
using Volo.Abp.Timing;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Volo.Abp.Application.Dtos
{
    public interface IEntityDto<TKey>
    {
        TKey Id { get; set; }
    }

    public class EntityDto<TKey> : IEntityDto<TKey>
    {
        public TKey Id { get; set; } = default!;
    }

    public class ExtensibleEntityDto<TKey> : EntityDto<TKey>, IHasExtraProperties
    {
        public ExtraPropertyDictionary ExtraProperties { get; set; } = new();
    }

    public interface ISortedResultRequest
    {
        string? Sorting { get; set; }
    }

    public interface IPagedResultRequest
    {
        int SkipCount { get; set; }
        int MaxResultCount { get; set; }
    }

    public class PagedAndSortedResultRequestDto : IPagedResultRequest, ISortedResultRequest
    {
        public int SkipCount { get; set; }
        public int MaxResultCount { get; set; } = 10;
        public string? Sorting { get; set; }
    }

    public class ListResultDto<T>
    {
        public IReadOnlyList<T> Items { get; set; } = [];

        public ListResultDto(IReadOnlyList<T> items) => Items = items;
    }

    public class PagedResultDto<T> : ListResultDto<T>
    {
        public long TotalCount { get; set; }

        public PagedResultDto(long totalCount, IReadOnlyList<T> items) : base(items) => TotalCount = totalCount;
    }
}

namespace Volo.Abp.Application
{
    public class AbpDddApplicationModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddAuthorizationCore();
            context.Services.AddSingleton<IAuthorizationPolicyProvider, AuthenticatedUserPolicyProvider>();
            context.Services.AddDistributedMemoryCache();
            context.Services.AddSingleton(typeof(Caching.IDistributedCache<>), typeof(Caching.DistributedCache<>));
        }
    }

    // Sign-in is a stand-in: every named policy asks only for an authenticated user.
    public class AuthenticatedUserPolicyProvider : IAuthorizationPolicyProvider
    {
        private static readonly AuthorizationPolicy Policy = new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build();

        /// <summary>
        /// Any policy name resolves to sign-in only, even one that was never defined. So this stub
        /// does not check the permission grants that ABP would check for these names.
        /// </summary>
        public Task<AuthorizationPolicy?> GetPolicyAsync(string policyName) => Task.FromResult<AuthorizationPolicy?>(Policy);
        public Task<AuthorizationPolicy> GetDefaultPolicyAsync() => Task.FromResult(Policy);
        public Task<AuthorizationPolicy?> GetFallbackPolicyAsync() => Task.FromResult<AuthorizationPolicy?>(null);
    }
}

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService : IRemoteService
    {
    }

    public interface ICrudAppService<TEntityDto, in TKey, in TGetListInput, in TCreateInput, in TUpdateInput> : IApplicationService
    {
        Task<TEntityDto> GetAsync(TKey id);
        Task<PagedResultDto<TEntityDto>> GetListAsync(TGetListInput input);
        Task<TEntityDto> CreateAsync(TCreateInput input);
        Task<TEntityDto> UpdateAsync(TKey id, TUpdateInput input);
        Task DeleteAsync(TKey id);
    }

    public abstract class ApplicationService : IApplicationService, ITransientDependency
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; } = default!;

        protected Type? ObjectMapperContext { get; set; }
        protected Type? LocalizationResource { get; set; }

        protected IObjectMapper ObjectMapper => ObjectMapperContext == null
            ? LazyServiceProvider.LazyGetRequiredService<IObjectMapper>()
            : (IObjectMapper)LazyServiceProvider.LazyGetRequiredService(typeof(IObjectMapper<>).MakeGenericType(ObjectMapperContext));
        protected ICurrentTenant CurrentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();
        protected ICurrentUser CurrentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();
        protected IGuidGenerator GuidGenerator => LazyServiceProvider.LazyGetRequiredService<IGuidGenerator>();
        protected IClock Clock => LazyServiceProvider.LazyGetRequiredService<IClock>();
        protected IAsyncQueryableExecuter AsyncExecuter => LazyServiceProvider.LazyGetRequiredService<IAsyncQueryableExecuter>();
        protected IUnitOfWorkManager UnitOfWorkManager => LazyServiceProvider.LazyGetRequiredService<IUnitOfWorkManager>();
        protected IUnitOfWork? CurrentUnitOfWork => UnitOfWorkManager.Current;
        protected IAuthorizationService AuthorizationService => LazyServiceProvider.LazyGetRequiredService<IAuthorizationService>();
        protected ILogger Logger => LazyServiceProvider.LazyGetService<ILoggerFactory>()?.CreateLogger(GetType().FullName!) ?? NullLogger.Instance;

        protected async Task CheckPolicyAsync(string? policyName)
        {
            if (string.IsNullOrEmpty(policyName)) return;
            var principal = LazyServiceProvider.LazyGetRequiredService<ICurrentPrincipalAccessor>().Principal ?? new ClaimsPrincipal();
            if (!(await AuthorizationService.AuthorizeAsync(principal, policyName)).Succeeded)
                throw new AbpAuthorizationException($"Authorization failed for the policy {policyName}.");
        }
    }

    public abstract class CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TCreateInput, TUpdateInput>(IRepository<TEntity, TKey> repository)
        : ApplicationService, ICrudAppService<TEntityDto, TKey, TGetListInput, TCreateInput, TUpdateInput>
        where TEntity : class, IEntity<TKey>
        where TEntityDto : IEntityDto<TKey>
    {
        protected IRepository<TEntity, TKey> Repository { get; } = repository;

        protected virtual string? GetPolicyName { get; set; }
        protected virtual string? GetListPolicyName { get; set; }
        protected virtual string? CreatePolicyName { get; set; }
        protected virtual string? UpdatePolicyName { get; set; }
        protected virtual string? DeletePolicyName { get; set; }

        public virtual async Task<TEntityDto> GetAsync(TKey id)
        {
            await CheckPolicyAsync(GetPolicyName);
            return await MapToGetOutputDtoAsync(await Repository.GetAsync(id));
        }

        public virtual async Task<PagedResultDto<TEntityDto>> GetListAsync(TGetListInput input)
        {
            await CheckPolicyAsync(GetListPolicyName);
            var query = await CreateFilteredQueryAsync(input);
            var totalCount = await AsyncExecuter.CountAsync(query);
            query = input is ISortedResultRequest { Sorting: { } sorting } && !string.IsNullOrWhiteSpace(sorting)
                ? query.OrderBy(sorting)
                : typeof(IHasCreationTime).IsAssignableFrom(typeof(TEntity))
                    ? query.OrderBy("CreationTime desc")
                    : query.OrderBy("Id desc");
            if (input is IPagedResultRequest paged) query = query.Skip(paged.SkipCount).Take(paged.MaxResultCount);
            var entities = await AsyncExecuter.ToListAsync(query);
            return new PagedResultDto<TEntityDto>(totalCount, await MapToGetListOutputDtosAsync(entities));
        }

        public virtual async Task<TEntityDto> CreateAsync(TCreateInput input)
        {
            await CheckCreatePolicyAsync();
            var entity = await MapToEntityAsync(input);
            await Repository.InsertAsync(entity, autoSave: true);
            return await MapToGetOutputDtoAsync(entity);
        }

        public virtual async Task<TEntityDto> UpdateAsync(TKey id, TUpdateInput input)
        {
            await CheckPolicyAsync(UpdatePolicyName);
            var entity = await Repository.GetAsync(id);
            ObjectMapper.Map(input, entity);
            await Repository.UpdateAsync(entity, autoSave: true);
            return await MapToGetOutputDtoAsync(entity);
        }

        public virtual async Task DeleteAsync(TKey id)
        {
            await CheckPolicyAsync(DeletePolicyName);
            await Repository.DeleteAsync(id);
        }

        protected virtual Task CheckCreatePolicyAsync() => CheckPolicyAsync(CreatePolicyName);

        protected virtual async Task<IQueryable<TEntity>> CreateFilteredQueryAsync(TGetListInput input) => await Repository.GetQueryableAsync();

        protected virtual Task<TEntityDto> MapToGetOutputDtoAsync(TEntity entity) => MapToGetListOutputDtoAsync(entity);

        protected virtual Task<TEntityDto> MapToGetListOutputDtoAsync(TEntity entity) => Task.FromResult(ObjectMapper.Map<TEntity, TEntityDto>(entity));

        protected virtual async Task<List<TEntityDto>> MapToGetListOutputDtosAsync(List<TEntity> entities)
        {
            var dtos = new List<TEntityDto>();
            foreach (var entity in entities) dtos.Add(await MapToGetListOutputDtoAsync(entity));
            return dtos;
        }

        protected virtual Task<TEntity> MapToEntityAsync(TCreateInput createInput)
        {
            var entity = ObjectMapper.Map<TCreateInput, TEntity>(createInput);
            if (entity is IEntity<Guid> guidEntity && guidEntity.Id == Guid.Empty)
                ObjectHelper.TrySetProperty(guidEntity, x => x.Id, () => GuidGenerator.Create());
            // This stub sets TenantId even when there is no current tenant, which overwrites a
            // mapped value with null. ABP skips the assignment when CurrentTenant.Id is null.
            if (entity is IMultiTenant multiTenant)
                ObjectHelper.TrySetProperty(multiTenant, x => x.TenantId, () => CurrentTenant.Id);
            return Task.FromResult(entity);
        }
    }
}
