/*
 * Declares data access for work orders and their parts: a filtered, sorted and paged list of
 * orders, a matching count, a lookup by package and device, and the newest operate record among
 * given types.
 */
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;

public interface IDailyMaintenanceWorkOrderRepository : IRepository<DailyMaintenanceWorkOrder, Guid>
{
    // states 为要保留的状态，为空不过滤；ids 不为 null 时只取这些工单；organizationUnitIds 为空不过滤
    Task<List<DailyMaintenanceWorkOrder>> GetListAsync(string? filter, Guid? dailyMaintenanceId, Guid? dailyMaintenancePackageId, List<Guid> organizationUnitIds,
        Guid? deviceId, string? devicePosition, bool? isDeferred, List<DailyMaintenanceWorkOrderState> states, DailyMaintenanceAuditState? auditState, List<Guid>? ids,
        Guid? executor, DateTime? createBeginTime, DateTime? createEndTime, DateTime? planBeginTime, DateTime? planEndTime, DateTime? realBeginTime,
        DateTime? realEndTime, bool? includeDetails, string? sorting, int skipCount, int maxResultCount);

    /// <summary>
    /// Takes the same filters as GetListAsync but no sorting or paging, so a count and a page built
    /// from the same input agree.
    /// </summary>
    Task<int> GetCountAsync(string? filter, Guid? dailyMaintenanceId, Guid? dailyMaintenancePackageId, List<Guid> organizationUnitIds,
        Guid? deviceId, string? devicePosition, bool? isDeferred, List<DailyMaintenanceWorkOrderState> states, DailyMaintenanceAuditState? auditState, List<Guid>? ids,
        Guid? executor, DateTime? createBeginTime, DateTime? createEndTime, DateTime? planBeginTime, DateTime? planEndTime, DateTime? realBeginTime,
        DateTime? realEndTime, bool? includeDetails);

    // 保养包中包含该设备的工单
    Task<DailyMaintenanceWorkOrder> GetByDeviceIdAsync(Guid packageId, Guid deviceId);
}

/// <summary>
/// Work order devices and team workers need only the standard repository operations.
/// </summary>
public interface IDailyMaintenanceWorkOrderDeviceRepository : IRepository<DailyMaintenanceWorkOrderDevice, Guid>
{
}

public interface IDailyMaintenanceWorkOrderTeamWorkerRepository : IRepository<DailyMaintenanceWorkOrderTeamWorker, Guid>
{
}

public interface IDailyMaintenanceWorkOrderOperateRecordRepository
{
    /// <summary>
    /// The result is nullable, so callers must handle an order with no record of the given types.
    /// </summary>
    Task<DailyMaintenanceWorkOrderOperateRecord?> GetLatestRecordAsync(Guid dailyMaintenanceWorkOrderId, List<DailyMaintenanceWorkOrderOperateType> operateTypes);
}
