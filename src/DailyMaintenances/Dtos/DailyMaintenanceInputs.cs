/*
 * Request shapes for listing plans, drawing them up, triggering them manually, binding articles,
 * taking snapshots and querying plans with their records.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Data;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances.Dtos;

/// <summary>
/// Every filter is nullable, so a request can leave any of them unset.
/// </summary>
public class DailyMaintenanceGetListInput : PagedAndSortedResultRequestDto
{
    public string? Filter { get; set; }
    public Guid? OrganizationUnitId { get; set; }
    public DailyMaintenanceState? State { get; set; }
    public DailyMaintenanceAuditState? AuditState { get; set; }
    public bool? CronTypeIsNone { get; set; }
}

// 方案只能编制创建
public class CreateDailyMaintenanceDto
{
}

/// <summary>
/// Code, cron type and child lists are not included, so a plain update touches only these header
/// fields.
/// </summary>
public class UpdateDailyMaintenanceDto
{
    public string Name { get; set; }
    public string? Description { get; set; }
    public Guid? OrganizationUnitId { get; set; }
    public DateTime? BeginTime { get; set; }
    public DateTime? EndTime { get; set; }
}

/// <summary>
/// Carries a full plan: the header fields plus device models and time strategies, each with its own
/// device id list.
/// </summary>
public class DailyMaintenanceDrawUpInput
{
    // 为空则创建，否则修改该方案
    public Guid? DailyMaintenanceId { get; set; }
    public string? Code { get; set; }
    public string Name { get; set; }
    public DailyMaintenanceCronType CronType { get; set; }
    public string? Description { get; set; }
    public Guid? OrganizationUnitId { get; set; }
    public DateTime? BeginTime { get; set; }
    public DateTime? EndTime { get; set; }
    public List<DailyMaintenanceDeviceModelInput> Models { get; set; } = [];
    public List<DailyMaintenanceCronInput> Crons { get; set; } = [];
}

public class DailyMaintenanceDeviceModelInput
{
    public Guid DeviceModelId { get; set; }
    public string DeviceModelName { get; set; }
    public List<Guid> DeviceIds { get; set; } = [];
    /// <summary>
    /// Order matters here: DailyMaintenanceDrawUpJob gives each standard its position in the plan's
    /// stored item list as its sort.
    /// </summary>
    public List<Guid> CompanyListDataItemIds { get; set; } = [];
    public ExtraPropertyDictionary ExtraProperties { get; set; } = new();
}

public class DailyMaintenanceCronInput
{
    public string Name { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// Kept as a list here, while DailyMaintenanceCron stores device ids as one comma-joined
    /// string.
    /// </summary>
    public List<Guid> DeviceIds { get; set; } = [];
    public DailyMaintenanceCronType CronType { get; set; }
    public string? DispatchCron { get; set; }
    public string? Cron { get; set; }
    public int? Period { get; set; }
    public string? Scheduler { get; set; }
    public string? SchedulerName { get; set; }
}

/// <summary>
/// Carries the planned start and end for a manual trigger of one plan.
/// </summary>
public class ManualTriggerInput
{
    public Guid DailyMaintenanceId { get; set; }
    public DateTime PlanBeginTime { get; set; }
    public DateTime PlanEndTime { get; set; }
}

public class BindDailyMaintenanceArticlesInput
{
    public Guid DailyMaintenanceId { get; set; }
    /// <summary>
    /// Each entry also carries the title, because DailyMaintenanceArticle stores the title next to
    /// the id.
    /// </summary>
    public List<DailyMaintenanceArticleInput> Articles { get; set; } = [];
}

public class DailyMaintenanceArticleInput
{
    public Guid ArticleId { get; set; }
    public string ArticleTitle { get; set; }
}

public class UnBindDailyMaintenanceArticlesInput
{
    public Guid DailyMaintenanceId { get; set; }
    public List<Guid> ArticleIds { get; set; } = [];
}

public class CreateSnapshotDto
{
    // 方案Id，为空则为所有方案
    public Guid? Id { get; set; }
}

public class GetListWithRecordsRequestDto
{
    /// <summary>
    /// Year is a plain int, so an omitted value arrives as 0.
    /// </summary>
    public int Year { get; set; }
    public Guid? OrganizationUnitId { get; set; }
    public DailyMaintenanceCronType? CronType { get; set; }
    public string? Filter { get; set; }
}
