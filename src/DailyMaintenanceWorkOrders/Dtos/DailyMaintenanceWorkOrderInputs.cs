/*
 * Requests for querying and driving work orders. The list input mixes single ids, id lists and
 * ranges for creation, plan and real times. The other inputs match the aggregate's transitions:
 * assign with helpers, grab, cooperate, quit, continue, stop, execute, close and try-complete.
 * There is also a nested submit of results per device and checklist item.
 */
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders.Dtos;

public class DailyMaintenanceWorkOrderGetListInput : PagedAndSortedResultRequestDto
{
    public string? Filter { get; set; }
    public Guid? DailyMaintenanceId { get; set; }
    public Guid? DailyMaintenancePackageId { get; set; }
    public Guid? OrganizationUnitId { get; set; }
    /// <summary>
    /// Sits beside the single OrganizationUnitId and starts as an empty list, not null.
    /// </summary>
    public List<Guid> OrganizationUnitIds { get; set; } = [];
    public bool? IncludeChildOrgs { get; set; }
    public Guid? DeviceId { get; set; }
    public string? DevicePosition { get; set; }
    // 快捷状态：0 未完成，1 超期未完成，2 超期，3 超期完成，4 超期关闭，5 我审批的
    public int? QuickState { get; set; }
    // 逗号分隔的状态值
    public string? States { get; set; }
    public DailyMaintenanceAuditState? AuditState { get; set; }
    public Guid? Executor { get; set; }
    public DateTime? CreateBeginTime { get; set; }
    public DateTime? CreateEndTime { get; set; }
    public DateTime? PlanBeginTime { get; set; }
    public DateTime? PlanEndTime { get; set; }
    public DateTime? RealBeginTime { get; set; }
    public DateTime? RealEndTime { get; set; }
    public bool? IncludeDetails { get; set; }
}

public class CreateUpdateDailyMaintenanceWorkOrderDto
{
    public string Code { get; set; }
    public Guid DailyMaintenanceId { get; set; }
    public Guid DailyMaintenancePackageId { get; set; }
    public Guid? OrganizationUnitId { get; set; }
    public DateTime BeginTime { get; set; }
    public DateTime EndTime { get; set; }
}

public class SubmitWorkOrderDto
{
    public Guid DailyMaintenanceWorkOrderId { get; set; }
    /// <summary>
    /// Nested by device, then result, then attachment; each result is named only by
    /// CompanyListDataItemId under its device, with no result id.
    /// </summary>
    public List<SubmitWorkOrderDeviceDto> Devices { get; set; } = [];
}

public class SubmitWorkOrderDeviceDto
{
    public Guid DeviceId { get; set; }
    public string DeviceName { get; set; }
    public List<SubmitWorkOrderResultDto> Results { get; set; } = [];
}

public class SubmitWorkOrderResultDto
{
    public Guid CompanyListDataItemId { get; set; }
    public string IssuName { get; set; }
    public double? SetValue { get; set; }
    public string? SetText { get; set; }
    public bool? IsOk { get; set; }
    public List<SubmitWorkOrderAttachmentDto> Attachments { get; set; } = [];
}

public class SubmitWorkOrderAttachmentDto
{
    public string FileToken { get; set; }
    public string FileName { get; set; }
    /// <summary>
    /// Called FileSize on the attachment entity, which also has no IsImage field.
    /// </summary>
    public long? Size { get; set; }
    public bool? IsImage { get; set; }
}

public class DailyMaintenanceWorkOrderTryCompleteInput
{
    /// <summary>
    /// Only names the order; TryComplete itself decides from the device flags whether the order
    /// finishes.
    /// </summary>
    public Guid DailyMaintenanceWorkOrderId { get; set; }
}

/// <summary>
/// Abstract base holding the order id and the executor pair; the empty subclasses only give each
/// operation its own input type.
/// </summary>
public abstract class DailyMaintenanceWorkOrderExecutorInput
{
    public Guid DailyMaintenanceWorkOrderId { get; set; }
    public Guid Executor { get; set; }
    public string ExecutorName { get; set; }
}

public class DailyMaintenanceWorkOrderAssignInput : DailyMaintenanceWorkOrderExecutorInput
{
    /// <summary>
    /// Each helper uses the team-worker create shape, including its own order id.
    /// </summary>
    public List<CreateUpdateDailyMaintenanceWorkOrderTeamWorkerDto> TeamWorkers { get; set; } = [];
}

public class DailyMaintenanceWorkOrderGrabInput : DailyMaintenanceWorkOrderExecutorInput
{
}

public class DailyMaintenanceWorkOrderCooperateInput : DailyMaintenanceWorkOrderExecutorInput
{
}

public class DailyMaintenanceWorkOrderQuitInput : DailyMaintenanceWorkOrderExecutorInput
{
}

public class DailyMaintenanceWorkOrderContinueInput
{
    public Guid DailyMaintenanceWorkOrderId { get; set; }
    public DateTime BeginTime { get; set; }
    public DateTime EndTime { get; set; }
}

/// <summary>
/// Inherits the new time window from the continue input and adds the operator and reason that
/// TryStop records.
/// </summary>
public class DailyMaintenanceWorkOrderStopInput : DailyMaintenanceWorkOrderContinueInput
{
    public Guid? StopOperator { get; set; }
    public string StopReason { get; set; }
}

public class DailyMaintenanceWorkOrderExecuteInput
{
    public Guid DailyMaintenanceWorkOrderId { get; set; }
    /// <summary>
    /// Matches SetRealBeginTime; the start time comes from the request, not the clock.
    /// </summary>
    public DateTime RealBeginTime { get; set; }
}

public class DailyMaintenanceWorkOrderCloseInput
{
    public Guid DailyMaintenanceWorkOrderId { get; set; }
    /// <summary>
    /// These two fields match the operator and reason arguments of the work order's Close.
    /// </summary>
    public Guid? CloseOperator { get; set; }
    public string CloseReason { get; set; }
}
