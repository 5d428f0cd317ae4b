// Stand-in for ABP's Volo.Abp.Autofac (not served here): Autofac as the container, with public
// properties of the modules' own classes autowired, as ABP's Autofac integration does.
using Autofac;
using Autofac.Core.Resolving.Pipeline;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.Autofac;

public class AbpAutofacServiceProviderFactory : IServiceProviderFactory<ContainerBuilder>
{
    public ContainerBuilder CreateBuilder(IServiceCollection services)
    {
        var modules = (IModuleContainer)services.Single(d => d.ServiceType == typeof(IModuleContainer)).ImplementationInstance!;
        var assemblies = modules.Modules.Select(m => m.Type.Assembly).ToHashSet();
        var builder = new ContainerBuilder();
        builder.ComponentRegistryBuilder.Registered += (_, registered) =>
        {
            if (!assemblies.Contains(registered.ComponentRegistration.Activator.LimitType.Assembly)) return;
            registered.ComponentRegistration.PipelineBuilding += (_, pipeline) =>
                pipeline.Use(PipelinePhase.Activation, MiddlewareInsertionMode.EndOfPhase, (context, next) =>
                {
                    next(context);
                    if (!context.NewInstanceActivated) return;
                    context.InjectProperties(context.Instance!);
                });
        };
        builder.Populate(services);
        return builder;
    }

    public IServiceProvider CreateServiceProvider(ContainerBuilder containerBuilder) => new AutofacServiceProvider(containerBuilder.Build());

    /// <summary>
    /// ABP's factory has no Build method and takes its ContainerBuilder through its constructor;
    /// this one creates its own ContainerBuilder in CreateBuilder.
    /// </summary>
    public static IServiceProvider Build(IServiceCollection services)
    {
        var factory = new AbpAutofacServiceProviderFactory();
        return factory.CreateServiceProvider(factory.CreateBuilder(services));
    }
}
