/*
 * Describes each device inside a work order: a snapshot of its identity, grouping and location,
 * plus a completion flag that the order reads in TryComplete. Child rows list the users who
 * execute the device and other work orders linked to it. Completion is one-way, because Complete
 * sets the flag and nothing clears it.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;

// 工单设备
public class DailyMaintenanceWorkOrderDevice : Entity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; private set; }
    public Guid DailyMaintenanceWorkOrderId { get; private set; }
    // 分组，为设备Id的文本
    public string Group { get; private set; }
    public Guid? ParentDeviceId { get; private set; }
    public Guid DeviceId { get; private set; }
    public string DeviceName { get; private set; }
    public string DeviceCode { get; private set; }
    /// <summary>
    /// Position and organisation unit are kept as plain text, not ids.
    /// </summary>
    public string? DevicePosition { get; private set; }
    public string? DeviceOrganizationUnit { get; private set; }
    public int Sort { get; private set; }
    /// <summary>
    /// Starts false; the order's TryComplete finishes the order only when this is true for every
    /// device.
    /// </summary>
    public bool IsCompleted { get; private set; }
    public List<DailyMaintenanceWorkOrderDeviceExecutor> Executors { get; private set; } = [];
    /// <summary>
    /// Links other work orders by id and code, along with the linking user and time.
    /// </summary>
    public List<DailyMaintenanceWorkOrderDeviceWorkOrder> WorkOrders { get; private set; } = [];

    protected DailyMaintenanceWorkOrderDevice()
    {
    }

    public DailyMaintenanceWorkOrderDevice(Guid id, Guid dailyMaintenanceWorkOrderId, string group, Guid? parentDeviceId, Guid deviceId, string deviceName,
        string deviceCode, string? devicePosition, string? deviceOrganizationUnit, int sort, Guid? tenantId)
        : base(id)
    {
        DailyMaintenanceWorkOrderId = dailyMaintenanceWorkOrderId;
        Group = group;
        ParentDeviceId = parentDeviceId;
        DeviceId = deviceId;
        DeviceName = deviceName;
        DeviceCode = deviceCode;
        DevicePosition = devicePosition;
        DeviceOrganizationUnit = deviceOrganizationUnit;
        Sort = sort;
        TenantId = tenantId;
    }

    /// <summary>
    /// Repeat calls have no further effect, and no results are checked here.
    /// </summary>
    public void Complete() => IsCompleted = true;
}

// 工单设备的执行人
public class DailyMaintenanceWorkOrderDeviceExecutor : Entity
{
    public Guid DailyMaintenanceWorkOrderDeviceId { get; private set; }
    public Guid UserId { get; private set; }

    protected DailyMaintenanceWorkOrderDeviceExecutor()
    {
    }
}

// 工单设备关联的其他工单
public class DailyMaintenanceWorkOrderDeviceWorkOrder : Entity
{
    public Guid DailyMaintenanceWorkOrderDeviceId { get; private set; }
    public Guid WorkOrderId { get; private set; }
    public string WorkOrderCode { get; private set; }
    public Guid UserId { get; private set; }
    public string? UserName { get; private set; }
    public DateTime LinkTime { get; private set; }

    protected DailyMaintenanceWorkOrderDeviceWorkOrder()
    {
    }

    /// <summary>
    /// LinkTime is supplied by the caller rather than read from the clock.
    /// </summary>
    public DailyMaintenanceWorkOrderDeviceWorkOrder(Guid dailyMaintenanceWorkOrderDeviceId, Guid workOrderId, string workOrderCode, Guid userId, string? userName, DateTime linkTime)
    {
        DailyMaintenanceWorkOrderDeviceId = dailyMaintenanceWorkOrderDeviceId;
        WorkOrderId = workOrderId;
        WorkOrderCode = workOrderCode;
        UserId = userId;
        UserName = userName;
        LinkTime = linkTime;
    }
}
