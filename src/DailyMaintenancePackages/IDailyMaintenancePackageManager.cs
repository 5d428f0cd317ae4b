/*
 * Declares the package-building contract and a package repository that adds nothing to ABP's
 * generic repository.
 */
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenancePackages;

public interface IDailyMaintenancePackageManager
{
    // 按方案当前版本生成保养包及其工单、工单结果；工单和结果在此保存，保养包由调用方保存
    Task<DailyMaintenancePackage> CreateByDailyMaintenanceAsync(DailyMaintenance dailyMaintenance, DateTime planBeginTime, DateTime planEndTime);
}

public interface IDailyMaintenancePackageRepository : IRepository<DailyMaintenancePackage, Guid>
{
}
