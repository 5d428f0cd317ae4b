/*
 * Tracks one maintenance work order from creation to an end state, owning its devices, helpers and
 * an operation log. State changes only through these methods: Assign or Grab give Pending, Start
 * gives WorkInProgress, TryStop gives PauseInProgress, Close gives Closed, and TryComplete gives
 * Completed once every device is done. No method checks the current state first, so callers must
 * keep the sequence valid.
 */
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;

// 日常维保工单
public class DailyMaintenanceWorkOrder : CreationAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; private set; }
    public string Code { get; private set; }
    public Guid DailyMaintenanceId { get; private set; }
    public string? DailyMaintenanceVersion { get; private set; }
    public Guid DailyMaintenancePackageId { get; private set; }
    public Guid? OrganizationUnitId { get; private set; }
    /// <summary>
    /// Orders built through the constructor start Unassigned, not Created.
    /// </summary>
    public DailyMaintenanceWorkOrderState State { get; private set; } = DailyMaintenanceWorkOrderState.Unassigned;
    public DailyMaintenanceAuditState AuditState { get; private set; }
    public Guid? Executor { get; private set; }
    public string? ExecutorName { get; private set; }
    public DateTime BeginTime { get; private set; }
    public DateTime EndTime { get; private set; }
    public DateTime? RealBeginTime { get; private set; }
    public DateTime? RealEndTime { get; private set; }
    public List<DailyMaintenanceWorkOrderDevice> Devices { get; private set; } = [];
    public List<DailyMaintenanceWorkOrderTeamWorker> TeamWorkers { get; private set; } = [];
    public List<DailyMaintenanceWorkOrderOperateRecord> OperateRecords { get; private set; } = [];

    protected DailyMaintenanceWorkOrder()
    {
    }

    public DailyMaintenanceWorkOrder(Guid id, string code, Guid dailyMaintenanceId, string? dailyMaintenanceVersion, Guid dailyMaintenancePackageId,
        Guid? organizationUnitId, DateTime beginTime, DateTime endTime, Guid? tenantId)
        : base(id)
    {
        Code = code;
        DailyMaintenanceId = dailyMaintenanceId;
        DailyMaintenanceVersion = dailyMaintenanceVersion;
        DailyMaintenancePackageId = dailyMaintenancePackageId;
        OrganizationUnitId = organizationUnitId;
        BeginTime = beginTime;
        EndTime = endTime;
        TenantId = tenantId;
    }

    // 超期：实际完成时间（未完成为现在）晚于计划结束时间
    public bool Deferred() => (RealEndTime ?? DateTime.Now) > EndTime;

    public void AddDevice(DailyMaintenanceWorkOrderDevice device) => Devices.Add(device);

    public void Assign(Guid executor, string executorName)
    {
        Executor = executor;
        ExecutorName = executorName;
        State = DailyMaintenanceWorkOrderState.Pending;
    }

    /// <summary>
    /// Same transition as Assign: it writes no operation record and replaces any current executor.
    /// </summary>
    public void Grab(Guid executor, string executorName) => Assign(executor, executorName);

    public void AddTeamWorker(DailyMaintenanceWorkOrderTeamWorker teamWorker) => TeamWorkers.Add(teamWorker);

    /// <summary>
    /// Removes every helper with that executor id; no match leaves the list unchanged.
    /// </summary>
    public void RemoveTeamWorker(Guid executor) => TeamWorkers.RemoveAll(x => x.Executor == executor);

    public void SetBeginEndTime(DateTime beginTime, DateTime endTime)
    {
        BeginTime = beginTime;
        EndTime = endTime;
    }

    public void TryStop(Guid? stopOperator, DateTime time, string reason)
    {
        // Guid.CreateVersion7 gives time-ordered ids to log entries instead of using an injected
        // generator.
        AddOperateRecord(new DailyMaintenanceWorkOrderOperateRecord(Guid.CreateVersion7(), Id, DailyMaintenanceWorkOrderOperateType.Stop, stopOperator, time, reason));
        State = DailyMaintenanceWorkOrderState.PauseInProgress;
    }

    public void Start() => State = DailyMaintenanceWorkOrderState.WorkInProgress;

    /// <summary>
    /// Only sets the time and leaves State untouched.
    /// </summary>
    public void SetRealBeginTime(DateTime realBeginTime) => RealBeginTime = realBeginTime;

    public void Close(Guid? closeOperator, DateTime time, string reason)
    {
        AddOperateRecord(new DailyMaintenanceWorkOrderOperateRecord(Guid.CreateVersion7(), Id, DailyMaintenanceWorkOrderOperateType.Close, closeOperator, time, reason));
        State = DailyMaintenanceWorkOrderState.Closed;
    }

    // 所有设备都已完成时完成工单
    public void TryComplete()
    {
        // All is true for an empty list, so an order with no devices completes on the first call.
        if (Devices.All(x => x.IsCompleted))
        {
            // ??= keeps the first completion time if TryComplete runs again.
            RealEndTime ??= DateTime.Now;
            State = DailyMaintenanceWorkOrderState.Completed;
        }
    }

    public void AddOperateRecord(DailyMaintenanceWorkOrderOperateRecord operateRecord) => OperateRecords.Add(operateRecord);
}
