/*
 * Represents a device placed in a plan, holding copied device details and its maintenance
 * standards. The constructor fills only the owner, remark, state and tenant. Until
 * UpdateDeviceInfo is called, the detail strings stay null and DeviceId and DeviceModelId stay
 * Guid.Empty.
 */
using Volo.Abp.Auditing;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances;

// 方案设备
public class DailyMaintenanceDevice : Entity<Guid>, IMultiTenant, IHasCreationTime
{
    public Guid? TenantId { get; private set; }
    public DateTime CreationTime { get; private set; }
    public Guid DailyMaintenanceId { get; private set; }
    public string? Remark { get; private set; }
    public DailyMaintenanceDeviceState State { get; private set; }
    // 分组，为设备Id的文本
    public string Group { get; private set; }
    public Guid? ParentDeviceId { get; private set; }
    public Guid DeviceId { get; private set; }
    public string DeviceName { get; private set; }
    public string DeviceCode { get; private set; }
    public string? DevicePosition { get; private set; }
    public string? DeviceOrganizationUnit { get; private set; }
    public Guid? AssetId { get; private set; }
    public int Sort { get; private set; }
    /// <summary>
    /// DailyMaintenanceDrawUpJob matches this value against the plan's DeviceModels, and a device
    /// whose model is not among them gets no standards.
    /// </summary>
    public Guid DeviceModelId { get; private set; }
    public string DeviceModelName { get; private set; }
    public List<DailyMaintenanceDeviceSop> Sops { get; private set; } = [];

    protected DailyMaintenanceDevice()
    {
    }

    public DailyMaintenanceDevice(Guid id, Guid dailyMaintenanceId, string? remark, DailyMaintenanceDeviceState state, Guid? tenantId)
        : base(id)
    {
        DailyMaintenanceId = dailyMaintenanceId;
        Remark = remark;
        State = state;
        TenantId = tenantId;
    }

    /// <summary>
    /// Sets all device details in one call; this class offers no way to change just one of them.
    /// </summary>
    public void UpdateDeviceInfo(string group, Guid? parentDeviceId, Guid deviceId, string deviceName, string deviceCode, string? devicePosition,
        string? deviceOrganizationUnit, Guid? assetId, int sort, Guid deviceModelId, string deviceModelName)
    {
        Group = group;
        ParentDeviceId = parentDeviceId;
        DeviceId = deviceId;
        DeviceName = deviceName;
        DeviceCode = deviceCode;
        DevicePosition = devicePosition;
        DeviceOrganizationUnit = deviceOrganizationUnit;
        AssetId = assetId;
        Sort = sort;
        DeviceModelId = deviceModelId;
        DeviceModelName = deviceModelName;
    }

    /// <summary>
    /// Appends without checking for duplicates, so the draw-up job skips items the device already
    /// has before it calls this.
    /// </summary>
    public void AddSop(DailyMaintenanceDeviceSop sop) => Sops.Add(sop);
}
