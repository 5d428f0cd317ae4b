/*
 * Implements the daily maintenance plan queries on EF Core. One private method builds the filtered
 * query, and the list and count methods both use it, so a page and its total always agree. Sorting
 * arrives as a Dynamic LINQ string.
 */
using System.Linq.Dynamic.Core;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.Uow;

namespace Jalrinix.DailyMaintenanceManagement.EntityFrameworkCore;

public class EfCoreDailyMaintenanceRepository(DailyMaintenanceManagementDbContext dbContext, IUnitOfWorkManager unitOfWorkManager)
    : EfCoreRepository<DailyMaintenanceManagementDbContext, DailyMaintenance, Guid>(dbContext, unitOfWorkManager), IDailyMaintenanceRepository
{
    public async Task<List<DailyMaintenance>> GetListAsync(string? filter, Guid? organizationUnitId, DailyMaintenanceState? state, DailyMaintenanceAuditState? auditState,
        bool? cronTypeIsNone, string sorting, int skipCount, int maxResultCount)
    {
        // Blank sorting falls back to newest first. Otherwise the text is parsed as property names
        // with asc or desc, for example "Name asc". Skip and Take run after the ordering.
        return await (await GetFilteredQueryAsync(filter, organizationUnitId, state, auditState, cronTypeIsNone))
            .OrderBy(sorting.IsNullOrWhiteSpace() ? "CreationTime desc" : sorting)
            .Skip(skipCount).Take(maxResultCount)
            .ToListAsync();
    }

    public async Task<long> GetCountAsync(string? filter, Guid? organizationUnitId, DailyMaintenanceState? state, DailyMaintenanceAuditState? auditState, bool? cronTypeIsNone)
    {
        return await (await GetFilteredQueryAsync(filter, organizationUnitId, state, auditState, cronTypeIsNone)).LongCountAsync();
    }

    private async Task<IQueryable<DailyMaintenance>> GetFilteredQueryAsync(string? filter, Guid? organizationUnitId, DailyMaintenanceState? state,
        DailyMaintenanceAuditState? auditState, bool? cronTypeIsNone)
    {
        // Each WhereIf adds its predicate only when its condition holds. The text filter matches a
        // substring of either Name or Code. cronTypeIsNone has three cases: null skips the filter,
        // true keeps only CronType None, and false keeps every other cron type.
        return (await GetQueryableAsync())
            .WhereIf(!filter.IsNullOrWhiteSpace(), x => x.Name.Contains(filter!) || x.Code.Contains(filter!))
            .WhereIf(organizationUnitId.HasValue, x => x.OrganizationUnitId == organizationUnitId)
            .WhereIf(state.HasValue, x => x.State == state)
            .WhereIf(auditState.HasValue, x => x.AuditState == auditState)
            .WhereIf(cronTypeIsNone == true, x => x.CronType == DailyMaintenanceCronType.None)
            .WhereIf(cronTypeIsNone == false, x => x.CronType != DailyMaintenanceCronType.None);
    }
}
