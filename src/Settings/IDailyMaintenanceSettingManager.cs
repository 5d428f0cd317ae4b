/*
 * Reads three work-order switches as booleans through ABP's setting manager. Each method passes a
 * fixed setting name to one shared parsing helper.
 */
using Volo.Abp.DependencyInjection;
using Volo.Abp.SettingManagement;

namespace Jalrinix.DailyMaintenanceManagement.Settings;

// 读取当前租户的工单设置，名称与设置服务相同
public interface IDailyMaintenanceSettingManager
{
    Task<bool> IsAutoBorrowAsync();
    Task<bool> IsNeedBorrowAsync();
    Task<bool> IsStartAfterBorrowAsync();
}

public class DailyMaintenanceSettingManager(ISettingManager settingManager) : IDailyMaintenanceSettingManager, ITransientDependency
{
    public Task<bool> IsAutoBorrowAsync() => IsTrueAsync("DailyMaintenanceWorkOrder.AutoBorrow");

    public Task<bool> IsNeedBorrowAsync() => IsTrueAsync("DailyMaintenanceWorkOrder.Borrow");

    public Task<bool> IsStartAfterBorrowAsync() => IsTrueAsync("DailyMaintenanceWorkOrder.StartAfterBorrow");

    /// <summary>
    /// bool.Parse accepts "true" or "false" in any letter case. It throws when the stored value is
    /// null or any other text, so an unset value with no default fails here instead of reading as
    /// false.
    /// </summary>
    private async Task<bool> IsTrueAsync(string name) => bool.Parse(await settingManager.GetOrNullForCurrentTenantAsync(name).ConfigureAwait(false));
}
