/*
 * Inputs for listing and editing work-order devices and helpers, plus a request that links another
 * work order to a device. Both list inputs extend ABP's paged and sorted request.
 */
using Volo.Abp.Application.Dtos;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders.Dtos;

public class DailyMaintenanceWorkOrderDeviceGetListInput : PagedAndSortedResultRequestDto
{
    public Guid? DailyMaintenanceWorkOrderId { get; set; }
    public Guid? ParentDeviceId { get; set; }
    public Guid? DeviceId { get; set; }
    public string? DevicePosition { get; set; }
    public string? DeviceOrganizationUnit { get; set; }
}

/// <summary>
/// Fields match the DailyMaintenanceWorkOrderDevice constructor, apart from the id, the tenant and
/// the completion flag.
/// </summary>
public class CreateUpdateDailyMaintenanceWorkOrderDeviceDto
{
    public Guid DailyMaintenanceWorkOrderId { get; set; }
    public string Group { get; set; }
    public Guid? ParentDeviceId { get; set; }
    public Guid DeviceId { get; set; }
    public string DeviceName { get; set; }
    public string DeviceCode { get; set; }
    public string? DevicePosition { get; set; }
    public string? DeviceOrganizationUnit { get; set; }
    public int Sort { get; set; }
}

/// <summary>
/// Holds no user or time, although the stored link also requires UserId, UserName and LinkTime.
/// </summary>
public class CreateDailyMaintenanceWorkOrderDeviceLinkWorkOrderDto
{
    public Guid DailyMaintenanceWorkOrderDeviceId { get; set; }
    public Guid WorkOrderId { get; set; }
    public string WorkOrderCode { get; set; }
}

public class DailyMaintenanceWorkOrderTeamWorkerGetListInput : PagedAndSortedResultRequestDto
{
    public Guid? DailyMaintenanceWorkOrderId { get; set; }
    public Guid? Executor { get; set; }
    public string? ExecutorName { get; set; }
}

/// <summary>
/// Same three fields as the DailyMaintenanceWorkOrderTeamWorker constructor takes after its id.
/// </summary>
public class CreateUpdateDailyMaintenanceWorkOrderTeamWorkerDto
{
    public Guid DailyMaintenanceWorkOrderId { get; set; }
    public Guid Executor { get; set; }
    public string ExecutorName { get; set; }
}
