/*
 * Exposes create, read, update and delete operations for work-order team-worker records through
 * ABP's generic CRUD application service, which performs the persistence through the injected
 * repository. Each operation is gated by the permission policy name set in the overridden
 * properties. List requests pass through the filtered-query override, which narrows the base query
 * by the optional criteria in the list input before the base class pages and maps the results to
 * DTOs.
 */
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders.Dtos;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using System.Linq.Expressions;
namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders
{
    public class DailyMaintenanceWorkOrderTeamWorkerAppService : CrudAppService<
        DailyMaintenanceWorkOrderTeamWorker,
        DailyMaintenanceWorkOrderTeamWorkerDto,
        Guid,
        DailyMaintenanceWorkOrderTeamWorkerGetListInput,
        CreateUpdateDailyMaintenanceWorkOrderTeamWorkerDto,
        CreateUpdateDailyMaintenanceWorkOrderTeamWorkerDto>, IDailyMaintenanceWorkOrderTeamWorkerAppService
    {
        private readonly IDailyMaintenanceWorkOrderTeamWorkerRepository _repository;
        /// <summary>
        /// Reading one record and listing records check the same policy name; only the write
        /// operations use names with an action suffix.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceWorkOrderTeamWorker";
        protected override string GetListPolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceWorkOrderTeamWorker";
        protected override string CreatePolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceWorkOrderTeamWorker.Create";
        protected override string UpdatePolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceWorkOrderTeamWorker.Update";
        protected override string DeletePolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceWorkOrderTeamWorker.Delete";
        public DailyMaintenanceWorkOrderTeamWorkerAppService(IDailyMaintenanceWorkOrderTeamWorkerRepository repository)
            : base(repository)
        {
            _repository = repository;
        }
        protected override async Task<IQueryable<DailyMaintenanceWorkOrderTeamWorker>> CreateFilteredQueryAsync(DailyMaintenanceWorkOrderTeamWorkerGetListInput input)
        {
            // Each WhereIf adds its predicate only when its condition holds, so a null id, a null
            // executor, or an empty or whitespace-only name (for example "  ") leaves that field
            // unfiltered. The id and executor are matched exactly, while the name matches any
            // record whose name contains the given text.
            return (await base.CreateFilteredQueryAsync(input))
                .WhereIf(input.DailyMaintenanceWorkOrderId != null, x => x.DailyMaintenanceWorkOrderId == input.DailyMaintenanceWorkOrderId)
                .WhereIf(input.Executor != null, x => x.Executor == input.Executor)
                .WhereIf(!string.IsNullOrWhiteSpace(input.ExecutorName), x => x.ExecutorName.Contains(input.ExecutorName));
        }
    }
}
