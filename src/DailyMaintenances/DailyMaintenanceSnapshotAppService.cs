/*
 * Exposes maintenance snapshots through ABP's CRUD service and adds three operations on top:
 * publishing a new snapshot of a maintenance, switching a maintenance to an existing snapshot
 * version, and reading a maintenance as it was at a version. Listing narrows the base query by
 * optional filters. Publishing and version reads are delegated to the maintenance manager, while
 * switching is done here against both repositories. Each write checks a permission before touching
 * data.
 */
using System;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances.Dtos;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using System.Linq.Expressions;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances
{
    public class DailyMaintenanceSnapshotAppService: CrudAppService<DailyMaintenanceSnapshot, DailyMaintenanceSnapshotDto, Guid, DailyMaintenanceSnapshotGetListInput, CreateUpdateDailyMaintenanceSnapshotDto, CreateUpdateDailyMaintenanceSnapshotDto> 
        ,IDailyMaintenanceSnapshotAppService
    {
        private readonly IDailyMaintenanceRepository _dailyMaintenanceRepository;
        private readonly IDailyMaintenanceSnapshotRepository _dailyMaintenanceSnapshotRepository;
        private readonly IDailyMaintenanceManager _dailyMaintenanceManager;
        
        /// <summary>
        /// Reading one snapshot and reading the list share the same permission, while create,
        /// update and delete each need their own.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceSnapshot";
            protected override string GetListPolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceSnapshot";
            protected override string CreatePolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceSnapshot.Create";
            protected override string UpdatePolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceSnapshot.Update";
            protected override string DeletePolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceSnapshot.Delete";
            
        public DailyMaintenanceSnapshotAppService(IDailyMaintenanceSnapshotRepository dailyMaintenanceSnapshotRepository,IDailyMaintenanceRepository dailyMaintenanceRepository,IDailyMaintenanceManager dailyMaintenanceManager) : base(dailyMaintenanceSnapshotRepository)
        {
            _dailyMaintenanceSnapshotRepository = dailyMaintenanceSnapshotRepository;
            _dailyMaintenanceRepository=dailyMaintenanceRepository;
            _dailyMaintenanceManager = dailyMaintenanceManager;
        }
        
        
        
        /// <summary>
        /// Each filter applies only when its input is set, so an empty input returns the unfiltered
        /// base query. The version filter matches substrings, so "1.2" also matches "1.2.3" and
        /// "11.2".
        /// </summary>
        protected override async Task<IQueryable<DailyMaintenanceSnapshot>> CreateFilteredQueryAsync(DailyMaintenanceSnapshotGetListInput input)
        {
            var queryable = (await base.CreateFilteredQueryAsync(input).ConfigureAwait(false))
                .WhereIf(input.DailyMaintenanceId.HasValue, x=>x.DailyMaintenanceId==input.DailyMaintenanceId)
                    .WhereIf(!string.IsNullOrWhiteSpace(input.Version), x=>x.Version.Contains(input.Version))
                ;
            return queryable;
        }
        
        public async Task PublishSnapshotAsync(Guid dailyMaintenanceId)
        {
            // Creating a snapshot counts as a create here, so publishing needs the create
            // permission.
            await CheckCreatePolicyAsync().ConfigureAwait(false);
            await _dailyMaintenanceManager.CreateSnapshotAsync(dailyMaintenanceId).ConfigureAwait(false);
        }
        
        public async Task EnableSnapshotAsync(Guid dailyMaintenanceId, string version)
        {
            // Switching the active version counts as an update of the snapshot resource.
            await CheckPolicyAsync(UpdatePolicyName).ConfigureAwait(false);
            var dailyMaintenance= await _dailyMaintenanceRepository
                .GetAsync(dailyMaintenanceId).ConfigureAwait(false);
            
            // This lookup makes the call fail with the repository's not-found exception when no
            // snapshot with exactly this version belongs to the maintenance, so the version below
            // is only written once both records exist.
            var snapShot = await  _dailyMaintenanceSnapshotRepository
                .GetAsync(x=>x.DailyMaintenanceId==dailyMaintenanceId&&x.Version==version).ConfigureAwait(false);
            
            dailyMaintenance.SetVersion(version);
            await _dailyMaintenanceRepository.UpdateAsync(dailyMaintenance).ConfigureAwait(false);
        }
        public async Task<DailyMaintenanceDto> GetByVersionAsync(
            Guid dailyMaintenanceId, string version
        )
        {
            // Rebuilding the maintenance at that version is left to the manager, and the result is
            // mapped to the same DTO used for a live maintenance.
            var dailyMaintenance= await _dailyMaintenanceManager.GetByVersionAsync(
                dailyMaintenanceId,
                version
            ).ConfigureAwait(false);
            
            return ObjectMapper.Map<DailyMaintenance,DailyMaintenanceDto>(
                dailyMaintenance
                );
        }
    }
}
