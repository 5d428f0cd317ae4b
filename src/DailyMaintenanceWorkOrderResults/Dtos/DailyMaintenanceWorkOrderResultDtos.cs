/*
 * Shapes results for transfer. The read model mirrors the aggregate and can also carry the
 * referenced plan SOP. The create/update input names a result by work order, device and checklist
 * item rather than by id.
 */
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Data;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrderResults.Dtos;

public class DailyMaintenanceWorkOrderResultDto : EntityDto<Guid>
{
    public Guid DailyMaintenanceWorkOrderId { get; set; }
    public Guid DeviceId { get; set; }
    public Guid DailyMaintenanceDeviceSopId { get; set; }
    /// <summary>
    /// Null unless a caller loads and sets it; only the id is copied from the entity.
    /// </summary>
    public DailyMaintenanceDeviceSopDto? DailyMaintenanceDeviceSop { get; set; }
    public Guid CompanyListDataItemId { get; set; }
    public int CompanyListDataItemSort { get; set; }
    public DailyMaintenanceWorkOrderResultState State { get; set; }
    public double? SetValue { get; set; }
    public string? SetText { get; set; }
    public bool? IsOk { get; set; }
    public DateTime? CompleteTime { get; set; }
    public List<DailyMaintenanceWorkOrderResultAttachmentDto> Attachments { get; set; } = [];
    public List<DailyMaintenanceWorkOrderResultSparePartDto> SpareParts { get; set; } = [];
}

public class DailyMaintenanceWorkOrderResultAttachmentDto : EntityDto<Guid>
{
    public string FileToken { get; set; }
    public string FileName { get; set; }
    public long? FileSize { get; set; }
    /// <summary>
    /// Mirrors the attachment's extra properties and starts as an empty dictionary, not null.
    /// </summary>
    public ExtraPropertyDictionary ExtraProperties { get; set; } = new();
}

public class DailyMaintenanceWorkOrderResultSparePartDto : EntityDto<Guid>
{
    public string SparePartName { get; set; }
    public double Quantity { get; set; }
}

/// <summary>
/// Has no State or CompleteTime; in the aggregate, Submit sets those from IsOk and the current
/// time.
/// </summary>
public class CreateUpdateDailyMaintenanceWorkOrderResultDto
{
    public Guid DailyMaintenanceWorkOrderId { get; set; }
    public Guid DeviceId { get; set; }
    public Guid CompanyListDataItemId { get; set; }
    public double? SetValue { get; set; }
    public string? SetText { get; set; }
    public bool? IsOk { get; set; }
}

public class CreateUpdateDailyMaintenanceWorkOrderResultSparePartDto
{
    public string SparePartName { get; set; }
    public double Quantity { get; set; }
}
