/*
 * Data access contracts for daily maintenance plans, their devices and the plans' snapshots.
 */
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances;

public interface IDailyMaintenanceRepository : IRepository<DailyMaintenance, Guid>
{
    /// <summary>
    /// GetCountAsync takes the same filter arguments, so one set of inputs gives both a page and
    /// its total. A null filter argument leaves that filter off.
    /// </summary>
    Task<List<DailyMaintenance>> GetListAsync(string? filter, Guid? organizationUnitId, DailyMaintenanceState? state, DailyMaintenanceAuditState? auditState,
        bool? cronTypeIsNone, string sorting, int skipCount, int maxResultCount);

    Task<long> GetCountAsync(string? filter, Guid? organizationUnitId, DailyMaintenanceState? state, DailyMaintenanceAuditState? auditState, bool? cronTypeIsNone);
}

public interface IDailyMaintenanceDeviceRepository : IRepository<DailyMaintenanceDevice, Guid>
{
}

public interface IDailyMaintenanceSnapshotRepository : IRepository<DailyMaintenanceSnapshot, Guid>
{
}
