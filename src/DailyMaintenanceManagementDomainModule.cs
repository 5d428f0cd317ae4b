/*
 * Empty domain-layer module with no dependencies or configuration.
 */
using Volo.Abp.Modularity;

namespace Jalrinix.DailyMaintenanceManagement;

public class DailyMaintenanceManagementDomainModule : AbpModule
{
}
