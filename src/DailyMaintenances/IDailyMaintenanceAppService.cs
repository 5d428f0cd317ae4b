/*
 * Declares services for plans, plan devices, plan lookup with records and plan snapshots. Plans
 * are created through DrawUpAsync, because the create DTO has no fields.
 */
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances;

public interface IDailyMaintenanceAppService : ICrudAppService<DailyMaintenanceDto, Guid, DailyMaintenanceGetListInput, CreateDailyMaintenanceDto, UpdateDailyMaintenanceDto>
{
    Task DrawUpAsync(DailyMaintenanceDrawUpInput input);
    Task ManualTriggerDrawUpAsync(Guid dailyMaintenanceId);
    Task PublishAsync(Guid id);
    Task CancelPublishAsync(Guid id);
    Task ManualTriggerAsync(ManualTriggerInput input);
    Task BindArticleAsync(BindDailyMaintenanceArticlesInput input);
    Task UnBindArticlesAsync(UnBindDailyMaintenanceArticlesInput input);
    Task CreateSnapshotAsync(CreateSnapshotDto input);
}

/// <summary>
/// Create and update use different DTOs: creation takes full device details and standards, while
/// update takes only remark and sort.
/// </summary>
public interface IDailyMaintenanceDeviceAppService : ICrudAppService<DailyMaintenanceDeviceDto, Guid, DailyMaintenanceDeviceGetListInput, CreateDailyMaintenanceDeviceDto, UpdateDailyMaintenanceDeviceDto>
{
}

public interface IDailyMaintenanceLookupAppService : IApplicationService
{
    Task<ListResultDto<DailyMaintenanceWithRecordsDto>> GetListWithRecordsAsync(GetListWithRecordsRequestDto input);
}

public interface IDailyMaintenanceSnapshotAppService : ICrudAppService<DailyMaintenanceSnapshotDto, Guid, DailyMaintenanceSnapshotGetListInput, CreateUpdateDailyMaintenanceSnapshotDto, CreateUpdateDailyMaintenanceSnapshotDto>
{
    Task PublishSnapshotAsync(Guid dailyMaintenanceId);
    Task EnableSnapshotAsync(Guid dailyMaintenanceId, string version);
    /// <summary>
    /// Returns a plan DTO rather than a snapshot DTO. This matches
    /// DailyMaintenanceManager.GetByVersionAsync, which serves the live plan when its version
    /// matches and otherwise rebuilds it from the snapshot.
    /// </summary>
    Task<DailyMaintenanceDto> GetByVersionAsync(Guid dailyMaintenanceId, string version);
}
