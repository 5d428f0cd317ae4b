/*
 * Fixed log entry for one operation on a work order, recording its kind, operator, time and
 * reason. The process instance id, process instance code and remark default to null, so the work
 * order's Stop and Close calls leave them unset.
 */
using Volo.Abp.Domain.Entities;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;

// 工单操作记录：暂停、关闭、借机
public class DailyMaintenanceWorkOrderOperateRecord : Entity<Guid>
{
    public Guid DailyMaintenanceWorkOrderId { get; private set; }
    public DailyMaintenanceWorkOrderOperateType OperateType { get; private set; }
    /// <summary>
    /// Null when no operator is passed in.
    /// </summary>
    public Guid? Operater { get; private set; }
    /// <summary>
    /// Comes from the caller, not the clock.
    /// </summary>
    public DateTime OperateTime { get; private set; }
    public string? OperateReason { get; private set; }
    public Guid? ProcessInstanceId { get; private set; }
    public string? ProcessInstanceCode { get; private set; }
    public string? Remark { get; private set; }

    protected DailyMaintenanceWorkOrderOperateRecord()
    {
    }

    public DailyMaintenanceWorkOrderOperateRecord(Guid id, Guid dailyMaintenanceWorkOrderId, DailyMaintenanceWorkOrderOperateType operateType, Guid? operater,
        DateTime operateTime, string? operateReason, Guid? processInstanceId = null, string? processInstanceCode = null, string? remark = null)
        : base(id)
    {
        DailyMaintenanceWorkOrderId = dailyMaintenanceWorkOrderId;
        OperateType = operateType;
        Operater = operater;
        OperateTime = operateTime;
        OperateReason = operateReason;
        ProcessInstanceId = processInstanceId;
        ProcessInstanceCode = processInstanceCode;
        Remark = remark;
    }
}
