/*
 * Stores one plan version as JSON in Content, written by
 * DailyMaintenanceManager.CreateSnapshotAsync. Version is nullable because a plan may be
 * snapshotted before it has a version.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances;

// 方案某个版本的快照，Content 为方案的 JSON
public class DailyMaintenanceSnapshot : CreationAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; private set; }
    public Guid DailyMaintenanceId { get; private set; }
    public string? Version { get; private set; }
    public string Content { get; private set; }

    protected DailyMaintenanceSnapshot()
    {
    }

    public DailyMaintenanceSnapshot(Guid id, Guid dailyMaintenanceId, string? version, string content, Guid? tenantId)
        : base(id)
    {
        DailyMaintenanceId = dailyMaintenanceId;
        Version = version;
        Content = content;
        TenantId = tenantId;
    }
}
