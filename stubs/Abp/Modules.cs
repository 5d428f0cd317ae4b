// Stand-ins for ABP packages not served here (Volo.Abp.AutoMapper and ObjectMapping, .Settings and
// .SettingManagement, .BackgroundJobs): only the members this project calls, doing the real work.
using System.Collections.Concurrent;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Settings;
using Volo.Abp.Uow;

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);
        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
    }

    public interface IObjectMapper<TContext> : IObjectMapper
    {
    }
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperOptions
    {
        public List<Action<IMapperConfigurationExpression>> Configurators { get; } = [];
        public List<Type> ValidatingProfiles { get; } = [];

        public void AddMaps<TModule>(bool validate = false)
        {
            var assembly = typeof(TModule).Assembly;
            Configurators.Add(c => c.AddMaps(assembly));
            if (validate) ValidatingProfiles.AddRange(assembly.GetTypes().Where(t => typeof(Profile).IsAssignableFrom(t) && !t.IsAbstract));
        }
    }

    // One mapper for every module's maps; its configuration is built and validated at start.
    public class AbpAutoMapperModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton<IMapper>(sp =>
            {
                var options = sp.GetRequiredService<IOptions<AbpAutoMapperOptions>>().Value;
                var configuration = new MapperConfiguration(c => options.Configurators.ForEach(configure => configure(c)));
                foreach (var profile in options.ValidatingProfiles) ((global::AutoMapper.Internal.IGlobalConfiguration)configuration).AssertConfigurationIsValid(profile.FullName!);
                return configuration.CreateMapper();
            });
            context.Services.AddSingleton<IObjectMapper, AutoMapperObjectMapper>();
        }

        public override void OnApplicationInitialization(ApplicationInitializationContext context)
            => context.ServiceProvider.GetRequiredService<IMapper>();
    }

    /// <summary>
    /// ABP's object mapper first looks for a registered IObjectMapper&lt;TSource, TDestination&gt;;
    /// this one always goes straight to AutoMapper.
    /// </summary>
    public class AutoMapperObjectMapper(IMapper mapper) : IObjectMapper
    {
        public TDestination Map<TSource, TDestination>(TSource source) => mapper.Map<TSource, TDestination>(source);
        public TDestination Map<TSource, TDestination>(TSource source, TDestination destination) => mapper.Map(source, destination);
    }

    public class AutoMapperObjectMapper<TContext>(IMapper mapper) : AutoMapperObjectMapper(mapper), IObjectMapper<TContext>
    {
    }

    public static class AbpAutoMapperExtensions
    {
        public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services)
            => services.AddSingleton<IObjectMapper<TContext>, AutoMapperObjectMapper<TContext>>();

        public static IMappingExpression<TSource, TDestination> Ignore<TSource, TDestination, TMember>(
            this IMappingExpression<TSource, TDestination> mappingExpression, System.Linq.Expressions.Expression<Func<TDestination, TMember>> destinationMember)
            => mappingExpression.ForMember(destinationMember, o => o.Ignore());
    }
}

namespace Volo.Abp.Settings
{
    public class SettingDefinition(string name, string? defaultValue = null)
    {
        public string Name { get; } = name;
        public string? DefaultValue { get; } = defaultValue;
    }

    public interface ISettingDefinitionContext
    {
        void Add(params SettingDefinition[] definitions);
    }

    public interface ISettingDefinitionProvider
    {
        void Define(ISettingDefinitionContext context);
    }

    public abstract class SettingDefinitionProvider : ISettingDefinitionProvider, ITransientDependency
    {
        public abstract void Define(ISettingDefinitionContext context);
    }
}

namespace Volo.Abp.SettingManagement
{
    public interface ISettingManager
    {
        Task<string?> GetOrNullForCurrentTenantAsync(string name);
        Task SetForCurrentTenantAsync(string name, string? value);
    }

    // Values per tenant, in memory; a setting without a value gives its definition's default.
    public class SettingManager : ISettingManager, ISingletonDependency, ISettingDefinitionContext
    {
        /// <summary>
        /// Values live only in this singleton's memory and are lost on restart, where ABP keeps
        /// them in its setting store.
        /// </summary>
        private readonly ConcurrentDictionary<(Guid?, string), string?> _values = new();
        private readonly Dictionary<string, SettingDefinition> _definitions = [];
        private readonly ICurrentTenant _currentTenant;

        public SettingManager(IEnumerable<ISettingDefinitionProvider> providers, ICurrentTenant currentTenant)
        {
            _currentTenant = currentTenant;
            foreach (var provider in providers) provider.Define(this);
        }

        public void Add(params SettingDefinition[] definitions)
        {
            foreach (var definition in definitions) _definitions[definition.Name] = definition;
        }

        /// <summary>
        /// Unlike ABP, there is no fallback to a value set without a tenant: a tenant with no value
        /// of its own gets the definition's default.
        /// </summary>
        public Task<string?> GetOrNullForCurrentTenantAsync(string name)
            => Task.FromResult(_values.TryGetValue((_currentTenant.Id, name), out var value) ? value : _definitions.GetValueOrDefault(name)?.DefaultValue);

        public Task SetForCurrentTenantAsync(string name, string? value)
        {
            _values[(_currentTenant.Id, name)] = value;
            return Task.CompletedTask;
        }
    }
}

namespace Volo.Abp.BackgroundJobs
{
    public enum BackgroundJobPriority
    {
        Normal = 15
    }

    public interface IAsyncBackgroundJob<in TArgs>
    {
        Task ExecuteAsync(TArgs args);
    }

    public abstract class AsyncBackgroundJob<TArgs> : IAsyncBackgroundJob<TArgs>
    {
        public abstract Task ExecuteAsync(TArgs args);
    }

    public interface IBackgroundJobManager
    {
        Task<string> EnqueueAsync<TArgs>(TArgs args, BackgroundJobPriority priority = BackgroundJobPriority.Normal, TimeSpan? delay = null);
    }

    // Runs the job after the delay, in-process, in a new scope under the args' tenant, and saves its unit of work.
    public class BackgroundJobManager(IServiceScopeFactory scopeFactory, ICurrentTenant currentTenant, ILogger<BackgroundJobManager> logger)
        : IBackgroundJobManager, ISingletonDependency
    {
        /// <summary>
        /// priority is ignored and nothing is persisted: unlike ABP's job store, a failed job is
        /// only logged and never retried, and a restart loses pending jobs.
        /// </summary>
        public Task<string> EnqueueAsync<TArgs>(TArgs args, BackgroundJobPriority priority = BackgroundJobPriority.Normal, TimeSpan? delay = null)
        {
            var jobId = Guid.NewGuid().ToString();
            _ = Task.Run(async () =>
            {
                await Task.Delay(delay ?? TimeSpan.Zero);
                try
                {
                    using var scope = scopeFactory.CreateScope();
                    using var tenant = currentTenant.Change(args!.GetType().GetProperty("TenantId")?.GetValue(args) as Guid?);
                    var job = scope.ServiceProvider.GetService<IAsyncBackgroundJob<TArgs>>();
                    if (job == null)
                    {
                        logger.LogWarning("No background job handles {ArgsType}.", typeof(TArgs).FullName);
                        return;
                    }
                    using var unitOfWork = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>().Begin();
                    await job.ExecuteAsync(args);
                    await unitOfWork.CompleteAsync();
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Background job {JobId} for {ArgsType} failed.", jobId, typeof(TArgs).FullName);
                }
            });
            return Task.FromResult(jobId);
        }
    }

    public class AbpBackgroundJobsModule : AbpModule
    {
        public override void PreConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.OnExposing(exposing =>
            {
                foreach (var jobType in exposing.ImplementationType.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IAsyncBackgroundJob<>)))
                    exposing.ExposedTypes.Add(new ServiceIdentifier(jobType));
            });
        }
    }
}
