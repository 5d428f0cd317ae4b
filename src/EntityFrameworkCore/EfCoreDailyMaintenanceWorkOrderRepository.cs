/*
 * Implements work order queries on EF Core, plus a lookup of a work order's latest operate record.
 * List and count share one filter builder, so every filter narrows both the same way. The list
 * adds Dynamic LINQ sorting, newest first by default, and paging. A work order can also be found
 * by package and device.
 */
using System.Linq.Dynamic.Core;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.Uow;

namespace Jalrinix.DailyMaintenanceManagement.EntityFrameworkCore;

public class EfCoreDailyMaintenanceWorkOrderRepository(DailyMaintenanceManagementDbContext dbContext, IUnitOfWorkManager unitOfWorkManager)
    : EfCoreRepository<DailyMaintenanceManagementDbContext, DailyMaintenanceWorkOrder, Guid>(dbContext, unitOfWorkManager), IDailyMaintenanceWorkOrderRepository
{
    /// <summary>
    /// A null argument leaves its filter off. GetFilteredQueryAsync shows how the list arguments
    /// differ from this.
    /// </summary>
    public async Task<List<DailyMaintenanceWorkOrder>> GetListAsync(string? filter, Guid? dailyMaintenanceId, Guid? dailyMaintenancePackageId, List<Guid> organizationUnitIds,
        Guid? deviceId, string? devicePosition, bool? isDeferred, List<DailyMaintenanceWorkOrderState> states, DailyMaintenanceAuditState? auditState, List<Guid>? ids,
        Guid? executor, DateTime? createBeginTime, DateTime? createEndTime, DateTime? planBeginTime, DateTime? planEndTime, DateTime? realBeginTime,
        DateTime? realEndTime, bool? includeDetails, string? sorting, int skipCount, int maxResultCount)
    {
        return await (await GetFilteredQueryAsync(filter, dailyMaintenanceId, dailyMaintenancePackageId, organizationUnitIds, deviceId, devicePosition, isDeferred, states,
                auditState, ids, executor, createBeginTime, createEndTime, planBeginTime, planEndTime, realBeginTime, realEndTime))
            .OrderBy(sorting.IsNullOrWhiteSpace() ? "CreationTime desc" : sorting)
            .Skip(skipCount).Take(maxResultCount)
            .ToListAsync();
    }

    public async Task<int> GetCountAsync(string? filter, Guid? dailyMaintenanceId, Guid? dailyMaintenancePackageId, List<Guid> organizationUnitIds,
        Guid? deviceId, string? devicePosition, bool? isDeferred, List<DailyMaintenanceWorkOrderState> states, DailyMaintenanceAuditState? auditState, List<Guid>? ids,
        Guid? executor, DateTime? createBeginTime, DateTime? createEndTime, DateTime? planBeginTime, DateTime? planEndTime, DateTime? realBeginTime,
        DateTime? realEndTime, bool? includeDetails)
    {
        return await (await GetFilteredQueryAsync(filter, dailyMaintenanceId, dailyMaintenancePackageId, organizationUnitIds, deviceId, devicePosition, isDeferred, states,
            auditState, ids, executor, createBeginTime, createEndTime, planBeginTime, planEndTime, realBeginTime, realEndTime)).CountAsync();
    }

    /// <summary>
    /// Searches only the given package for a work order whose device list holds the device. With no
    /// match it throws EntityNotFoundException rather than returning null. With several matches the
    /// query sets no order, so which one comes back is not fixed.
    /// </summary>
    public async Task<DailyMaintenanceWorkOrder> GetByDeviceIdAsync(Guid packageId, Guid deviceId)
    {
        return await (await GetQueryableAsync()).FirstOrDefaultAsync(x => x.DailyMaintenancePackageId == packageId && x.Devices.Any(d => d.DeviceId == deviceId))
               ?? throw new EntityNotFoundException(typeof(DailyMaintenanceWorkOrder));
    }

    // 超期与工单的 Deferred() 相同：实际完成时间（未完成为现在）晚于计划结束时间
    private async Task<IQueryable<DailyMaintenanceWorkOrder>> GetFilteredQueryAsync(string? filter, Guid? dailyMaintenanceId, Guid? dailyMaintenancePackageId,
        List<Guid> organizationUnitIds, Guid? deviceId, string? devicePosition, bool? isDeferred, List<DailyMaintenanceWorkOrderState> states,
        DailyMaintenanceAuditState? auditState, List<Guid>? ids, Guid? executor, DateTime? createBeginTime, DateTime? createEndTime, DateTime? planBeginTime,
        DateTime? planEndTime, DateTime? realBeginTime, DateTime? realEndTime)
    {
        // Captured once, so both deferred branches and every row compare against the same
        // local-time instant. Example: with EndTime 10:00, RealEndTime null and now 11:00, the
        // test is 11:00 > 10:00, so the order counts as deferred. An order that finished at 09:30
        // would not count.
        var now = DateTime.Now;
        // Lists and ids are treated differently: an empty organizationUnitIds or states list
        // applies no filter, but an empty, non-null ids list matches nothing. Filtering by unit
        // drops orders that have no unit. Every time range is inclusive at both ends, and a null
        // time fails any bound on it, so an unfinished order never passes realEndTime. Devices
        // with no position never match devicePosition.
        return (await GetQueryableAsync())
            .WhereIf(!filter.IsNullOrWhiteSpace(), x => x.Code.Contains(filter!))
            .WhereIf(dailyMaintenanceId.HasValue, x => x.DailyMaintenanceId == dailyMaintenanceId)
            .WhereIf(dailyMaintenancePackageId.HasValue, x => x.DailyMaintenancePackageId == dailyMaintenancePackageId)
            .WhereIf(organizationUnitIds.Count > 0, x => x.OrganizationUnitId != null && organizationUnitIds.Contains(x.OrganizationUnitId.Value))
            .WhereIf(deviceId.HasValue, x => x.Devices.Any(d => d.DeviceId == deviceId))
            .WhereIf(!devicePosition.IsNullOrWhiteSpace(), x => x.Devices.Any(d => d.DevicePosition!.Contains(devicePosition!)))
            .WhereIf(isDeferred == true, x => (x.RealEndTime ?? now) > x.EndTime)
            .WhereIf(isDeferred == false, x => (x.RealEndTime ?? now) <= x.EndTime)
            .WhereIf(states.Count > 0, x => states.Contains(x.State))
            .WhereIf(auditState.HasValue, x => x.AuditState == auditState)
            .WhereIf(ids != null, x => ids!.Contains(x.Id))
            .WhereIf(executor.HasValue, x => x.Executor == executor)
            .WhereIf(createBeginTime.HasValue, x => x.CreationTime >= createBeginTime)
            .WhereIf(createEndTime.HasValue, x => x.CreationTime <= createEndTime)
            .WhereIf(planBeginTime.HasValue, x => x.BeginTime >= planBeginTime)
            .WhereIf(planEndTime.HasValue, x => x.EndTime <= planEndTime)
            .WhereIf(realBeginTime.HasValue, x => x.RealBeginTime >= realBeginTime)
            .WhereIf(realEndTime.HasValue, x => x.RealEndTime <= realEndTime);
    }
}

/// <summary>
/// Reads operate records straight from the DbContext set rather than through a generic repository.
/// ITransientDependency lets ABP's conventional registration pick up the class.
/// </summary>
public class EfCoreDailyMaintenanceWorkOrderOperateRecordRepository(DailyMaintenanceManagementDbContext dbContext)
    : IDailyMaintenanceWorkOrderOperateRecordRepository, ITransientDependency
{
    /// <summary>
    /// Returns the record with the latest OperateTime among the given operate types for one work
    /// order, or null when there is none. An empty type list always gives null, and ties on
    /// OperateTime have no fixed winner.
    /// </summary>
    public Task<DailyMaintenanceWorkOrderOperateRecord?> GetLatestRecordAsync(Guid dailyMaintenanceWorkOrderId, List<DailyMaintenanceWorkOrderOperateType> operateTypes)
    {
        return dbContext.Set<DailyMaintenanceWorkOrderOperateRecord>()
            .Where(x => x.DailyMaintenanceWorkOrderId == dailyMaintenanceWorkOrderId && operateTypes.Contains(x.OperateType))
            .OrderByDescending(x => x.OperateTime)
            .FirstOrDefaultAsync();
    }
}
