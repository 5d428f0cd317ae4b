/*
 * Builds a yearly view of maintenance plans with their sessions. Plan filters and a creation-year
 * window on sessions are applied to two queries, which are left-joined from the sessions side and
 * read back as two lists. Plans are then deduplicated and ordered by creation time. Each plan is
 * paired with its own sessions, ordered by start time, and mapped to DTOs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenancePackages;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Linq;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances
{
    [Authorize]
    public class DailyMaintenanceLookupAppService : DailyMaintenanceManagementAppService, IDailyMaintenanceLookupAppService
    {
        private readonly IDailyMaintenanceRepository _dailyMaintenanceRepository;
        private readonly IDailyMaintenancePackageRepository _dailyMaintenancePackageRepository;

        public DailyMaintenanceLookupAppService(
            IDailyMaintenanceRepository dailyMaintenanceRepository,
            IDailyMaintenancePackageRepository dailyMaintenancePackageRepository)
        {
            _dailyMaintenanceRepository = dailyMaintenanceRepository;
            _dailyMaintenancePackageRepository = dailyMaintenancePackageRepository;
        }

        public async Task<ListResultDto<DailyMaintenanceWithRecordsDto>> GetListWithRecordsAsync(GetListWithRecordsRequestDto input)
        {
            var queryable = await _dailyMaintenanceRepository.GetQueryableAsync();
            var packageQueryable = await _dailyMaintenancePackageRepository.GetQueryableAsync();

            // 日期范围等级
            var creationTime = input.Year > 0 ? new DateTime(input.Year, 1, 1) : (DateTime?)null;
            // When Year is above zero the window runs from the first tick of January 1 to the last
            // tick of December 31, because adding a day's ticks minus one reaches
            // 23:59:59.9999999; a Year of zero or less leaves both bounds null, so sessions are
            // not filtered by date.
            var creationTimeEnd = input.Year > 0 ? new DateTime(input.Year, 12, 31).AddTicks(TimeSpan.TicksPerDay - 1) : (DateTime?)null;

            // Each WhereIf adds its predicate only when the matching input is set, so an empty
            // request keeps every plan.
            queryable = queryable
                .WhereIf(input.OrganizationUnitId != null, x => x.OrganizationUnitId == input.OrganizationUnitId)
                .WhereIf(input.CronType != null, x => x.CronType == input.CronType)
                .WhereIf(!input.Filter.IsNullOrWhiteSpace(), x =>
                    x.Name.Contains(input.Filter));

            packageQueryable = packageQueryable
                .WhereIf(creationTime.HasValue, x => x.CreationTime >= creationTime.Value)
                .WhereIf(creationTimeEnd.HasValue, x => x.CreationTime <= creationTimeEnd.Value);

            // The join starts from sessions, so a session whose plan was removed by the filters
            // still yields a row, with a null plan.
            var query = from dailyMaintenancePackage in packageQueryable
                        join dailyMaintenance in queryable on dailyMaintenancePackage.DailyMaintenanceId equals dailyMaintenance.Id into dm
                        from dailyMaintenance in dm.DefaultIfEmpty()
                        select new
                        {
                            dailyMaintenance,
                            dailyMaintenancePackage
                        };

            // The same joined query is executed twice, once per projection, so both lists are read
            // from the same joined rows.
            var dailyMaintenances = await AsyncExecuter.ToListAsync(query.Select(x => x.dailyMaintenance));
            var dailyMaintenancePackages = await AsyncExecuter.ToListAsync(query.Select(x => x.dailyMaintenancePackage));

            var result = new List<DailyMaintenanceWithRecordsDto>();

            // Null plans from the left join are skipped here, so sessions without a plan that
            // passed the filters are never returned. A plan comes once a session, so each is taken once.
            foreach (var dailyMaintenance in dailyMaintenances.Where(x => x != null).Distinct().OrderBy(x => x.CreationTime))
            {
                // Sessions are scanned once per plan, so the work grows with the number of plans
                // times sessions.
                var packages = dailyMaintenancePackages.Where(x => x.DailyMaintenanceId == dailyMaintenance.Id).OrderBy(x => x.BeginTime).ToList();
                var plan = new DailyMaintenanceWithRecordsDto
                {
                    DailyMaintenance = ObjectMapper.Map<DailyMaintenance, DailyMaintenanceDto>(dailyMaintenance),
                    Packages = ObjectMapper.Map<List<DailyMaintenancePackage>, List<DailyMaintenancePackages.Dtos.DailyMaintenancePackageDto>>(packages)
                };
                result.Add(plan);
            }

            // An empty list is returned when no session in the window has a plan that passes the
            // filters.
            return new ListResultDto<DailyMaintenanceWithRecordsDto>(result);
        }
    }
}
