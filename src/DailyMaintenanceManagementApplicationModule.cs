/*
 * Application-layer module that pulls in the domain, contracts, ABP application, AutoMapper,
 * background job and asset borrow/return modules, and registers AutoMapper as its object mapper.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.AutoMapper;
using Volo.Abp.Application;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.Modularity;
using Jalrinix.AssetManagement;

namespace Jalrinix.DailyMaintenanceManagement;

[DependsOn(
    typeof(DailyMaintenanceManagementDomainModule),
    typeof(DailyMaintenanceManagementApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpAutoMapperModule),
    typeof(AbpBackgroundJobsModule),
    typeof(AssetManagementAbpFlowableBorrowReturnModule)
)]
public class DailyMaintenanceManagementApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAutoMapperObjectMapper<DailyMaintenanceManagementApplicationModule>();
        Configure<AbpAutoMapperOptions>(options =>
        {
            // validate: true checks each loaded map's member list when the configuration is built,
            // so an unmatched member fails early rather than mapping silently.
            options.AddMaps<DailyMaintenanceManagementApplicationModule>(validate: true);
        });
    }
}
