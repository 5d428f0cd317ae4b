/*
 * Declares a get and a set for each of the two setting groups, and each call exchanges its whole
 * group as one DTO.
 */
using Jalrinix.DailyMaintenanceManagement.Settings.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.DailyMaintenanceManagement.Settings;

public interface IDailyMaintenanceSettingAppService : IApplicationService
{
    Task<DailyMaintenancePackageSettingDto> GetDailyMaintenancePackageSettingAsync();
    Task SetDailyMaintenancePackageSettingAsync(DailyMaintenancePackageSettingDto input);
    Task<DailyMaintenanceWorkOrderSettingDto> GetDailyMaintenanceWorkOrderSettingAsync();
    Task SetDailyMaintenanceWorkOrderSettingAsync(DailyMaintenanceWorkOrderSettingDto input);
}
