/*
 * Inputs for listing, creating and updating plan devices and their standards.
 */
namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances.Dtos;

public class DailyMaintenanceDeviceGetListInput : Volo.Abp.Application.Dtos.PagedAndSortedResultRequestDto
{
    public Guid? DailyMaintenanceId { get; set; }
}

/// <summary>
/// One request carries all the device details together with the device's standards.
/// </summary>
public class CreateDailyMaintenanceDeviceDto
{
    public Guid DailyMaintenanceId { get; set; }
    public string? Remark { get; set; }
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
    public List<CreateDailyMaintenanceDeviceSopDto> Sops { get; set; } = [];
}

/// <summary>
/// Only the remark and sort can change after creation; device details and standards are not part of
/// this update.
/// </summary>
public class UpdateDailyMaintenanceDeviceDto
{
    public string? Remark { get; set; }
    public int Sort { get; set; }
}

public class CreateDailyMaintenanceDeviceSopDto
{
    public Guid CompanyListDataItemId { get; set; }
    public int CompanyListDataItemSort { get; set; }
    public int ProductTreeNodeSort { get; set; }
}

/// <summary>
/// Has exactly the create fields, so a standard is edited with the same shape it was created with.
/// </summary>
public class UpdateDailyMaintenanceDeviceSopDto : CreateDailyMaintenanceDeviceSopDto
{
}
