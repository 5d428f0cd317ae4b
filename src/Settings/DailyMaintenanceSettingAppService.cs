/*
 * Reads and writes per-tenant on/off options for maintenance packages and work orders through
 * ABP's setting manager. Each getter reads one string per key for the current tenant and parses it
 * to a bool. Each setter stores the bools as their ToString form, so a value a setter writes
 * always parses in the matching getter. The key strings are repeated in each getter and setter and
 * must stay identical, or a setting saved under one name is not read under the other.
 */
using Jalrinix.DailyMaintenanceManagement.Settings.Dtos;
using Jalrinix.DailyMaintenanceManagement.Settings;
using System.Threading.Tasks;
using Volo.Abp.SettingManagement;
using Microsoft.AspNetCore.Authorization;
using System;

namespace Jalrinix.DailyMaintenanceManagement.Settings
{
    public class DailyMaintenanceSettingAppService : DailyMaintenanceManagementAppService, IDailyMaintenanceSettingAppService
    {
        private readonly ISettingManager _settingManager;

        public DailyMaintenanceSettingAppService(ISettingManager settingManager)
        {
            _settingManager = settingManager;
        }

        public async Task<DailyMaintenancePackageSettingDto> GetDailyMaintenancePackageSettingAsync()
        {
            // Boolean.Parse throws on null and on anything but true or false, ignoring case. A
            // missing or malformed setting therefore fails the whole call rather than defaulting
            // to false.
            return new DailyMaintenancePackageSettingDto
            {
                AutoAffirm = Boolean.Parse(await _settingManager.GetOrNullForCurrentTenantAsync("DailyMaintenancePackage.AutoAffirm")),
                OnlyOneOrder = Boolean.Parse(await _settingManager.GetOrNullForCurrentTenantAsync("DailyMaintenancePackage.OnlyOneOrder")),
            };
        }
        /// <summary>
        /// Only the setters carry Authorize in this class.
        /// </summary>
        [Authorize]
        public async Task SetDailyMaintenancePackageSettingAsync(DailyMaintenancePackageSettingDto input)
        {
            // bool.ToString gives True or False, the form Boolean.Parse accepts in the getter.
            await _settingManager.SetForCurrentTenantAsync("DailyMaintenancePackage.AutoAffirm", input.AutoAffirm.ToString());
            await _settingManager.SetForCurrentTenantAsync("DailyMaintenancePackage.OnlyOneOrder", input.OnlyOneOrder.ToString());
        }

        public async Task<DailyMaintenanceWorkOrderSettingDto> GetDailyMaintenanceWorkOrderSettingAsync()
        {
            // The five keys are read in sequence, and any null or unparseable value throws as in
            // the package getter.
            return new DailyMaintenanceWorkOrderSettingDto
            {
                AutoDispatch = Boolean.Parse(await _settingManager.GetOrNullForCurrentTenantAsync("DailyMaintenanceWorkOrder.AutoDispatch")),
                AutoBorrow = Boolean.Parse(await _settingManager.GetOrNullForCurrentTenantAsync("DailyMaintenanceWorkOrder.AutoBorrow")),
                Borrow = Boolean.Parse(await _settingManager.GetOrNullForCurrentTenantAsync("DailyMaintenanceWorkOrder.Borrow")),
                StartAfterBorrow = Boolean.Parse(await _settingManager.GetOrNullForCurrentTenantAsync("DailyMaintenanceWorkOrder.StartAfterBorrow")),
                CompleteAfterReturn = Boolean.Parse(await _settingManager.GetOrNullForCurrentTenantAsync("DailyMaintenanceWorkOrder.CompleteAfterReturn")),
            };
        }
        [Authorize]
        public async Task SetDailyMaintenanceWorkOrderSettingAsync(DailyMaintenanceWorkOrderSettingDto input)
        {
            // Each key here must pair with the same property as in the getter above.
            await _settingManager.SetForCurrentTenantAsync("DailyMaintenanceWorkOrder.AutoDispatch", input.AutoDispatch.ToString());
            await _settingManager.SetForCurrentTenantAsync("DailyMaintenanceWorkOrder.AutoBorrow", input.AutoBorrow.ToString());
            await _settingManager.SetForCurrentTenantAsync("DailyMaintenanceWorkOrder.Borrow", input.Borrow.ToString());
            await _settingManager.SetForCurrentTenantAsync("DailyMaintenanceWorkOrder.StartAfterBorrow", input.StartAfterBorrow.ToString());
            await _settingManager.SetForCurrentTenantAsync("DailyMaintenanceWorkOrder.CompleteAfterReturn", input.CompleteAfterReturn.ToString());
        }
    }
}
