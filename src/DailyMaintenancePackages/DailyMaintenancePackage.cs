/*
 * Records one run of a maintenance plan version over a planned time window, with a snapshot of the
 * plan's devices in order. Both entities are filled only by their public constructors or by
 * AddDevice. The protected parameterless constructors leave every field at its default.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenancePackages;

// 保养包：方案某个版本在一个计划周期内的执行记录
public class DailyMaintenancePackage : CreationAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; private set; }
    public Guid DailyMaintenanceId { get; private set; }
    public string? DailyMaintenanceVersion { get; private set; }
    public DateTime BeginTime { get; private set; }
    public DateTime EndTime { get; private set; }
    public List<DailyMaintenancePackageDevice> Devices { get; private set; } = [];

    protected DailyMaintenancePackage()
    {
    }

    public DailyMaintenancePackage(Guid id, Guid dailyMaintenanceId, string? dailyMaintenanceVersion, DateTime beginTime, DateTime endTime, Guid? tenantId)
        : base(id)
    {
        DailyMaintenanceId = dailyMaintenanceId;
        DailyMaintenanceVersion = dailyMaintenanceVersion;
        BeginTime = beginTime;
        EndTime = endTime;
        TenantId = tenantId;
    }

    /// <summary>
    /// Appends with no check for a repeated DeviceId or a matching package id; the manager passes
    /// package.Id to each device itself.
    /// </summary>
    public void AddDevice(DailyMaintenancePackageDevice device) => Devices.Add(device);
}

public class DailyMaintenancePackageDevice : Entity<Guid>
{
    public Guid DailyMaintenancePackageId { get; private set; }
    public Guid DeviceId { get; private set; }
    public string DeviceName { get; private set; }
    public string DeviceCode { get; private set; }
    /// <summary>
    /// Copied from the plan device, and the manager adds devices already ordered by it.
    /// </summary>
    public int Sort { get; private set; }

    protected DailyMaintenancePackageDevice()
    {
    }

    public DailyMaintenancePackageDevice(Guid id, Guid dailyMaintenancePackageId, Guid deviceId, string deviceName, string deviceCode, int sort)
        : base(id)
    {
        DailyMaintenancePackageId = dailyMaintenancePackageId;
        DeviceId = deviceId;
        DeviceName = deviceName;
        DeviceCode = deviceCode;
        Sort = sort;
    }
}
