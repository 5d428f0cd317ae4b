/*
 * Enumerations for plan, audit, cron type, device and cron entry states; zero is None in each, so
 * unset values read as None.
 */
namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances;

// 方案状态，发布及以后的状态不能编辑
public enum DailyMaintenanceState
{
    None = 0,
    DrawingUp = 1,
    DrawnUp = 2,
    Published = 3
}

public enum DailyMaintenanceAuditState
{
    None = 0,
    Auditing = 1,
    AuditPass = 2
}

// 时间策略类型，None 为手动触发
public enum DailyMaintenanceCronType
{
    None = 0,
    Cron = 1
}

public enum DailyMaintenanceDeviceState
{
    None = 0
}

public enum DailyMaintenanceCronState
{
    None = 0
}
