/*
 * Registers the module's DbContext on a SQLite database named by the Default connection string,
 * and creates that database at startup when it does not exist.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Modularity;

namespace Jalrinix.DailyMaintenanceManagement.EntityFrameworkCore;

[DependsOn(typeof(DailyMaintenanceManagementDomainModule))]
public class DailyMaintenanceManagementEntityFrameworkCoreModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var connectionString = context.Services.GetConfiguration().GetConnectionString("Default");
        // Split queries issue one SQL statement per included collection. This keeps the many
        // auto-included collections from multiplying rows in a single join.
        context.Services.AddDbContext<DailyMaintenanceManagementDbContext>(options =>
            options.UseSqlite(connectionString, sqlite => sqlite.UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery)));
    }

    // 数据库不存在时创建
    public override void OnApplicationInitialization(ApplicationInitializationContext context)
    {
        // AddDbContext registers the context as scoped, so a scope is opened here to resolve it
        // outside a request. EnsureCreated does nothing to an existing database, so later model
        // changes are not applied to it.
        using var scope = context.ServiceProvider.CreateScope();
        scope.ServiceProvider.GetRequiredService<DailyMaintenanceManagementDbContext>().Database.EnsureCreated();
    }
}
