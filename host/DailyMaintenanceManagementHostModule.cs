/*
 * Builds the host module from the application module, the EF Core module and ABP's MVC module. Its
 * class body adds no configuration of its own.
 */
using Jalrinix.DailyMaintenanceManagement.EntityFrameworkCore;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Modularity;

namespace Jalrinix.DailyMaintenanceManagement;

[DependsOn(
    typeof(DailyMaintenanceManagementApplicationModule),
    typeof(DailyMaintenanceManagementEntityFrameworkCoreModule),
    typeof(AbpAspNetCoreMvcModule)
)]
public class DailyMaintenanceManagementHostModule : AbpModule
{
}
