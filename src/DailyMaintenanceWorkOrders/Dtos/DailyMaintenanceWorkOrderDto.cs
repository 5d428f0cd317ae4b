/*
 * Read model for a work order and its children. Besides mirroring the aggregate, it carries values
 * the entity does not hold, such as the plan code, an overdue flag, process tasks and past
 * auditors. Each device can also carry its results, so all of these are filled in by whoever
 * builds the DTO.
 */
using Jalrinix.AbpFlowable;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrderResults.Dtos;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders.Dtos;

public class DailyMaintenanceWorkOrderDto : ExtensibleEntityDto<Guid>
{
    public string Code { get; set; }
    public Guid DailyMaintenanceId { get; set; }
    public string? DailyMaintenanceCode { get; set; }
    public string? DailyMaintenanceVersion { get; set; }
    public Guid DailyMaintenancePackageId { get; set; }
    public Guid? OrganizationUnitId { get; set; }
    public DailyMaintenanceWorkOrderState State { get; set; }
    public DailyMaintenanceAuditState AuditState { get; set; }
    public Guid? Executor { get; set; }
    public string? ExecutorName { get; set; }
    public DateTime BeginTime { get; set; }
    public DateTime EndTime { get; set; }
    public DateTime? RealBeginTime { get; set; }
    public DateTime? RealEndTime { get; set; }
    public DateTime CreationTime { get; set; }
    // 是否超期
    public bool IsTimeOut { get; set; }
    public List<DailyMaintenanceWorkOrderDeviceDto> Devices { get; set; } = [];
    public List<DailyMaintenanceWorkOrderTeamWorkerDto> TeamWorkers { get; set; } = [];
    public List<DailyMaintenanceWorkOrderOperateRecordDto> OperateRecords { get; set; } = [];
    /// <summary>
    /// ProcessTaskDto comes from Jalrinix.AbpFlowable, and the entity has no matching field.
    /// </summary>
    public List<ProcessTaskDto> ProcessTaskDtos { get; set; } = [];
    public List<string> HistoryAuditors { get; set; } = [];
}

/// <summary>
/// Inherits the device input fields and adds the id, the completion flag, executors, links and
/// results.
/// </summary>
public class DailyMaintenanceWorkOrderDeviceDto : CreateUpdateDailyMaintenanceWorkOrderDeviceDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
    public bool IsCompleted { get; set; }
    public List<DailyMaintenanceWorkOrderDeviceExecutorDto> Executors { get; set; } = [];
    public List<DailyMaintenanceWorkOrderDeviceLinkWorkOrderDto> WorkOrders { get; set; } = [];
    /// <summary>
    /// Results are not children of the device entity; they are separate aggregates keyed by work
    /// order and device id.
    /// </summary>
    public List<DailyMaintenanceWorkOrderResultDto> Results { get; set; } = [];
}

public class DailyMaintenanceWorkOrderDeviceExecutorDto
{
    public Guid UserId { get; set; }
}

public class DailyMaintenanceWorkOrderDeviceLinkWorkOrderDto
{
    public Guid WorkOrderId { get; set; }
    public string WorkOrderCode { get; set; }
    public Guid UserId { get; set; }
    public string? UserName { get; set; }
    public DateTime LinkTime { get; set; }
}

public class DailyMaintenanceWorkOrderTeamWorkerDto : CreateUpdateDailyMaintenanceWorkOrderTeamWorkerDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
}

/// <summary>
/// Leaves out the record's own id and its work-order id.
/// </summary>
public class DailyMaintenanceWorkOrderOperateRecordDto
{
    public DailyMaintenanceWorkOrderOperateType OperateType { get; set; }
    public Guid? Operater { get; set; }
    public DateTime OperateTime { get; set; }
    public string? OperateReason { get; set; }
    public Guid? ProcessInstanceId { get; set; }
    public string? ProcessInstanceCode { get; set; }
    public string? Remark { get; set; }
}
