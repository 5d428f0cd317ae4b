/*
 * Result repository with no members beyond ABP's generic IRepository.
 */
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrderResults;

public interface IDailyMaintenanceWorkOrderResultRepository : IRepository<DailyMaintenanceWorkOrderResult, Guid>
{
}
