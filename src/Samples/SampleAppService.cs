/*
 * Exposes a fixed sample value, a bulk delete across the four daily maintenance repositories, and
 * a way to queue a work order statistics job for the current tenant. Every method requires an
 * authenticated caller. The class holds only the injected references and forwards all work to
 * them.
 */
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenancePackages;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrderResults;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;
using Jalrinix.Utility.Date;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.BackgroundJobs;

namespace Jalrinix.DailyMaintenanceManagement.Samples
{
    /// <summary>
    /// RemoteService(false) keeps ABP from publishing these methods as HTTP endpoints, so only
    /// in-process callers reach them.
    /// </summary>
    [RemoteService(false)]
    [Authorize]
    public class SampleAppService : DailyMaintenanceManagementAppService, ISampleAppService
    {
        private readonly IDailyMaintenanceRepository _dailyMaintenanceRepository;
        private readonly IDailyMaintenancePackageRepository _dailyMaintenancePackageRepository;
        private readonly IDailyMaintenanceWorkOrderRepository _dailyMaintenanceWorkOrderRepository;
        private readonly IDailyMaintenanceWorkOrderResultRepository _dailyMaintenanceWorkOrderResultRepository;
        private readonly IBackgroundJobManager _backgroundJobManager;       

        public SampleAppService(
            IDailyMaintenanceRepository dailyMaintenanceRepository,
            IDailyMaintenancePackageRepository dailyMaintenancePackageRepository,
            IDailyMaintenanceWorkOrderRepository dailyMaintenanceWorkOrderRepository, 
            IDailyMaintenanceWorkOrderResultRepository dailyMaintenanceWorkOrderResultRepository,
            IBackgroundJobManager backgroundJobManager)
        {
            _dailyMaintenanceRepository = dailyMaintenanceRepository;
            _dailyMaintenancePackageRepository = dailyMaintenancePackageRepository;
            _dailyMaintenanceWorkOrderRepository = dailyMaintenanceWorkOrderRepository;
            _dailyMaintenanceWorkOrderResultRepository = dailyMaintenanceWorkOrderResultRepository;
            _backgroundJobManager = backgroundJobManager;
        }

        public Task<SampleDto> GetAsync()
        {
            return Task.FromResult(
                new SampleDto
                {
                    Value = 42
                }
            );
        }

        /// <summary>
        /// Returns the same constant as GetAsync, and the class-level Authorize already covers both
        /// methods.
        /// </summary>
        public Task<SampleDto> GetAuthorizedAsync()
        {
            return Task.FromResult(
                new SampleDto
                {
                    Value = 42
                }
            );
        }

        public async Task DeleteAllAsync()
        {
            // The predicate targets only rows with a non-null TenantId, so host rows, whose
            // TenantId is null, are never removed here. The four deletes run one after another in
            // this order.
            await _dailyMaintenanceRepository.DeleteAsync(x => x.TenantId != null);
            await _dailyMaintenancePackageRepository.DeleteAsync(x => x.TenantId != null);
            await _dailyMaintenanceWorkOrderRepository.DeleteAsync(x => x.TenantId != null);
            await _dailyMaintenanceWorkOrderResultRepository.DeleteAsync(x => x.TenantId != null);
        }

        public async Task StatisticAsync(DateTime begin)
        {
            // The method returns once the job is queued, and its handler computes the statistics
            // later. TenantId is null when the host calls this.
            await _backgroundJobManager.EnqueueAsync(new DailyMaintenanceWorkOrderUpdateStatisticArgs { TenantId = CurrentTenant.Id, StatisticTime = begin.Begin() });
        }
    }
}
