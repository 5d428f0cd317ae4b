/*
 * Base for the module's application services, which take localized text from the module's resource
 * and object maps from the mapper registered under the application module.
 */
using Jalrinix.DailyMaintenanceManagement.Localization;
using Volo.Abp.Application.Services;

namespace Jalrinix.DailyMaintenanceManagement;

public abstract class DailyMaintenanceManagementAppService : ApplicationService
{
    protected DailyMaintenanceManagementAppService()
    {
        LocalizationResource = typeof(DailyMaintenanceManagementResource);
        ObjectMapperContext = typeof(DailyMaintenanceManagementApplicationModule);
    }
}
