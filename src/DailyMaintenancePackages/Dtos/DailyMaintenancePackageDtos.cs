/*
 * Carries package data across the application boundary: a read model of the aggregate with its
 * devices and an optional plan, plus slim create and update inputs.
 */
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances.Dtos;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenancePackages.Dtos;

public class DailyMaintenancePackageDto : EntityDto<Guid>
{
    public Guid DailyMaintenanceId { get; set; }
    public string? DailyMaintenanceVersion { get; set; }
    public DateTime BeginTime { get; set; }
    public DateTime EndTime { get; set; }
    public DateTime CreationTime { get; set; }
    public List<DailyMaintenancePackageDeviceDto> Devices { get; set; } = [];
    /// <summary>
    /// Null unless the caller fills it; the entity has no such navigation.
    /// </summary>
    public DailyMaintenanceDto? DailyMaintenance { get; set; }
}

/// <summary>
/// Reuses the create shape's fields and adds the row id and the owning package id.
/// </summary>
public class DailyMaintenancePackageDeviceDto : CreateDailyMaintenancePackageDeviceDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
    public Guid DailyMaintenancePackageId { get; set; }
}

public class CreateDailyMaintenancePackageDto
{
    public Guid DailyMaintenanceId { get; set; }
    public DateTime BeginTime { get; set; }
    public DateTime EndTime { get; set; }
}

/// <summary>
/// Carries only the time window, with no plan id.
/// </summary>
public class UpdateDailyMaintenancePackageDto
{
    public DateTime BeginTime { get; set; }
    public DateTime EndTime { get; set; }
}

public class CreateDailyMaintenancePackageDeviceDto
{
    public Guid DeviceId { get; set; }
    public string DeviceName { get; set; }
    public string DeviceCode { get; set; }
    public int Sort { get; set; }
}

public class UpdateDailyMaintenancePackageDeviceDto
{
    public int Sort { get; set; }
}
