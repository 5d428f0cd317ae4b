/*
 * Maps the daily maintenance, package, work order and work-order result entities onto one EF Core
 * model. Most aggregates have their child collections marked auto-include, so any query over those
 * types loads the children without explicit Include calls. The module's SQLite setup splits these
 * loads into separate queries. Child types that have no Id property get a shadow Guid key instead.
 */
using Jalrinix.DailyMaintenanceManagement.DailyMaintenancePackages;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrderResults;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Jalrinix.DailyMaintenanceManagement.EntityFrameworkCore;

// 聚合的子集合随聚合一起加载
public class DailyMaintenanceManagementDbContext(DbContextOptions<DailyMaintenanceManagementDbContext> options)
    : AbpDbContext<DailyMaintenanceManagementDbContext>(options)
{
    protected override void OnModelCreating(ModelBuilder builder)
    {
        builder.Entity<DailyMaintenance>(b =>
        {
            b.Navigation(x => x.DeviceModels).AutoInclude();
            b.Navigation(x => x.Devices).AutoInclude();
            b.Navigation(x => x.Crons).AutoInclude();
            b.Navigation(x => x.Articles).AutoInclude();
        });
        // Devices auto-include their Sops as well, so loading a plan brings its devices and each
        // device's Sops in the same call.
        builder.Entity<DailyMaintenanceDevice>().Navigation(x => x.Sops).AutoInclude();
        builder.Entity<DailyMaintenanceSnapshot>();
        builder.Entity<DailyMaintenancePackage>().Navigation(x => x.Devices).AutoInclude();
        builder.Entity<DailyMaintenanceWorkOrder>(b =>
        {
            b.Navigation(x => x.Devices).AutoInclude();
            b.Navigation(x => x.TeamWorkers).AutoInclude();
            b.Navigation(x => x.OperateRecords).AutoInclude();
        });
        builder.Entity<DailyMaintenanceWorkOrderDevice>(b =>
        {
            b.Navigation(x => x.Executors).AutoInclude();
            b.Navigation(x => x.WorkOrders).AutoInclude();
        });
        builder.Entity<DailyMaintenanceWorkOrderResult>(b =>
        {
            b.Navigation(x => x.Attachments).AutoInclude();
            b.Navigation(x => x.SpareParts).AutoInclude();
        });

        // 这些子实体没有Id属性，以影子主键保存
        foreach (var type in new[] { typeof(DailyMaintenanceDeviceModel), typeof(DailyMaintenanceArticle), typeof(DailyMaintenanceWorkOrderDeviceExecutor), typeof(DailyMaintenanceWorkOrderDeviceWorkOrder) })
        {
            // The shadow key is a Guid, so EF Core fills it when the row is inserted. Code can
            // reach it only through the change tracker, for example Entry(x).Property("Id").
            builder.Entity(type).Property<Guid>("Id");
            builder.Entity(type).HasKey("Id");
        }

        base.OnModelCreating(builder);
    }
}
