/*
 * Saves snapshots of a daily maintenance plan's current state and returns the plan as it stood at
 * a named version.
 */
namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances;

public interface IDailyMaintenanceManager
{
    // 保存方案当前版本的快照
    Task CreateSnapshotAsync(DailyMaintenance dailyMaintenance);

    Task CreateSnapshotAsync(Guid dailyMaintenanceId);

    // 当前版本为方案本身，否则从该版本的快照还原，没有则为 null
    Task<DailyMaintenance?> GetByVersionAsync(Guid dailyMaintenanceId, string version);
}
