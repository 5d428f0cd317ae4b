/*
 * Output shapes for a plan and its parts, mostly mirroring the entity properties, plus a DTO that
 * pairs a plan with its packages.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Data;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances.Dtos;

/// <summary>
/// Carries all four child lists in full, so one DTO describes the whole plan.
/// </summary>
public class DailyMaintenanceDto : EntityDto<Guid>
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string? Description { get; set; }
    public Guid? OrganizationUnitId { get; set; }
    public DailyMaintenanceCronType CronType { get; set; }
    public DailyMaintenanceState State { get; set; }
    public DailyMaintenanceAuditState AuditState { get; set; }
    public bool IsEnabled { get; set; }
    public string? Version { get; set; }
    public DateTime? BeginTime { get; set; }
    public DateTime? EndTime { get; set; }
    public DateTime CreationTime { get; set; }
    public List<DailyMaintenanceDeviceModelDto> DeviceModels { get; set; } = [];
    public List<DailyMaintenanceDeviceDto> Devices { get; set; } = [];
    public List<DailyMaintenanceCronDto> Crons { get; set; } = [];
    public List<DailyMaintenanceArticleDto> Articles { get; set; } = [];
}

/// <summary>
/// Has no Id because the entity is not keyed by a single Guid. DeviceIds and CompanyListDataItemIds
/// stay as the stored comma-joined strings, so clients must split them.
/// </summary>
public class DailyMaintenanceDeviceModelDto
{
    public Guid DailyMaintenanceId { get; set; }
    public string? DeviceModelCode { get; set; }
    public Guid DeviceModelId { get; set; }
    public string DeviceModelName { get; set; }
    public string DeviceIds { get; set; }
    public string CompanyListDataItemIds { get; set; }
    public ExtraPropertyDictionary ExtraProperties { get; set; } = new();
}

public class DailyMaintenanceDeviceDto : EntityDto<Guid>
{
    public Guid DailyMaintenanceId { get; set; }
    public string? Remark { get; set; }
    public DailyMaintenanceDeviceState State { get; set; }
    public string Group { get; set; }
    public Guid? ParentDeviceId { get; set; }
    public Guid DeviceId { get; set; }
    public string DeviceName { get; set; }
    public string DeviceCode { get; set; }
    public string? DevicePosition { get; set; }
    public string? DeviceOrganizationUnit { get; set; }
    public Guid? AssetId { get; set; }
    public int Sort { get; set; }
    public Guid DeviceModelId { get; set; }
    public string DeviceModelName { get; set; }
    public DateTime CreationTime { get; set; }
    public List<DailyMaintenanceDeviceSopDto> Sops { get; set; } = [];
}

/// <summary>
/// Inherits the item id and both sort values from the create DTO and adds its own id and owners. It
/// implements IEntityDto because it already has a base class.
/// </summary>
public class DailyMaintenanceDeviceSopDto : CreateDailyMaintenanceDeviceSopDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
    public Guid DailyMaintenanceId { get; set; }
    public Guid DailyMaintenanceDeviceId { get; set; }
}

/// <summary>
/// DeviceIds is a Guid list here, while DailyMaintenanceCron stores one comma-joined string, so
/// mapping between them must split and join.
/// </summary>
public class DailyMaintenanceCronDto : EntityDto<Guid>
{
    public Guid DailyMaintenanceId { get; set; }
    public string Name { get; set; }
    public string? Description { get; set; }
    public List<Guid> DeviceIds { get; set; } = [];
    public string? Scheduler { get; set; }
    public string? SchedulerName { get; set; }
    public int Sort { get; set; }
    public DailyMaintenanceCronType? CronType { get; set; }
    public string? DispatchCron { get; set; }
    public string? Cron { get; set; }
    public int? Period { get; set; }
    public DailyMaintenanceCronState State { get; set; }
    public DateTime? LastTriggerTime { get; set; }
}

/// <summary>
/// Exposes only the article id and title, without the owning plan id.
/// </summary>
public class DailyMaintenanceArticleDto
{
    public Guid ArticleId { get; set; }
    public string ArticleTitle { get; set; }
}

/// <summary>
/// Packages uses the package DTO from the DailyMaintenancePackages namespace and defaults to an
/// empty list.
/// </summary>
public class DailyMaintenanceWithRecordsDto
{
    public DailyMaintenanceDto DailyMaintenance { get; set; }
    public List<DailyMaintenancePackages.Dtos.DailyMaintenancePackageDto> Packages { get; set; } = [];
}
