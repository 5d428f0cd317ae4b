/*
 * Stores one time strategy of a plan: the devices it covers, its scheduler and its cron settings.
 * The device list is kept as one comma-joined string, while DailyMaintenanceCronDto exposes it as
 * a Guid list.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances;

// 时间策略，设备以逗号连接保存
public class DailyMaintenanceCron : Entity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; private set; }
    public Guid DailyMaintenanceId { get; private set; }
    public string Name { get; private set; }
    public string? Description { get; private set; }
    public string DeviceIds { get; private set; }
    public string? Scheduler { get; private set; }
    public string? SchedulerName { get; private set; }
    public int Sort { get; private set; }
    /// <summary>
    /// CronType is nullable here, while the plan's own CronType is not.
    /// </summary>
    public DailyMaintenanceCronType? CronType { get; private set; }
    public string? DispatchCron { get; private set; }
    public string? Cron { get; private set; }
    public int? Period { get; private set; }
    public DailyMaintenanceCronState State { get; private set; }
    /// <summary>
    /// In this class, LastTriggerTime is set only by the constructor.
    /// </summary>
    public DateTime? LastTriggerTime { get; private set; }

    protected DailyMaintenanceCron()
    {
    }

    /// <summary>
    /// Sends the scheduler and cron values through the same setters used later, so construction and
    /// update assign them the same way.
    /// </summary>
    public DailyMaintenanceCron(Guid id, Guid dailyMaintenanceId, string name, string? description, string deviceIds, string? scheduler, string? schedulerName,
        int sort, DailyMaintenanceCronType? cronType, string? dispatchCron, string? cron, int? period, DailyMaintenanceCronState state,
        DateTime? lastTriggerTime, Guid? tenantId)
        : base(id)
    {
        DailyMaintenanceId = dailyMaintenanceId;
        Name = name;
        Description = description;
        DeviceIds = deviceIds;
        SetScheduler(scheduler, schedulerName);
        Sort = sort;
        SetCron(cronType, dispatchCron, cron, period);
        State = state;
        LastTriggerTime = lastTriggerTime;
        TenantId = tenantId;
    }

    /// <summary>
    /// Overwrites all four cron values together, so a caller who changes one must pass the others
    /// again or they become null.
    /// </summary>
    public void SetCron(DailyMaintenanceCronType? cronType, string? dispatchCron, string? cron, int? period)
    {
        CronType = cronType;
        DispatchCron = dispatchCron;
        Cron = cron;
        Period = period;
    }

    public void SetScheduler(string? scheduler, string? schedulerName)
    {
        Scheduler = scheduler;
        SchedulerName = schedulerName;
    }
}
