/*
 * Snapshot DTOs: create and update share one shape, and the output adds Id and CreationTime. The
 * output implements IEntityDto because it already inherits the shared shape.
 */
using Volo.Abp.Application.Dtos;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances.Dtos;

public class DailyMaintenanceSnapshotDto : CreateUpdateDailyMaintenanceSnapshotDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
    public DateTime CreationTime { get; set; }
}

public class DailyMaintenanceSnapshotGetListInput : PagedAndSortedResultRequestDto
{
    public Guid? DailyMaintenanceId { get; set; }
    public string? Version { get; set; }
}

public class CreateUpdateDailyMaintenanceSnapshotDto
{
    public Guid DailyMaintenanceId { get; set; }
    public string? Version { get; set; }
    public string Content { get; set; }
}
