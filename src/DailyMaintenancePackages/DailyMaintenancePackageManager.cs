/*
 * Expands a maintenance plan into a package, its work orders and one result row per device SOP.
 * Devices are first copied into the package in Sort order. A per-tenant setting then decides
 * whether all devices share one work order or each gets its own. Work orders and results are
 * inserted through their repositories here, while the returned package is left for the caller to
 * save.
 */
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrderResults;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;
using Jalrinix.DeviceManagement.CodeGenerator;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;
using Volo.Abp.SettingManagement;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenancePackages;

public class DailyMaintenancePackageManager(
    IGuidGenerator guidGenerator,
    IDailyMaintenanceCodeGenerator dailyMaintenanceCodeGenerator,
    ISettingManager settingManager,
    IDailyMaintenanceWorkOrderRepository dailyMaintenanceWorkOrderRepository,
    IDailyMaintenanceWorkOrderResultRepository dailyMaintenanceWorkOrderResultRepository) : IDailyMaintenancePackageManager, ITransientDependency
{
    public async Task<DailyMaintenancePackage> CreateByDailyMaintenanceAsync(DailyMaintenance dailyMaintenance, DateTime planBeginTime, DateTime planEndTime)
    {
        var package = new DailyMaintenancePackage(guidGenerator.Create(), dailyMaintenance.Id, dailyMaintenance.Version, planBeginTime, planEndTime, dailyMaintenance.TenantId);
        // Sorting once here fixes the order of both the package devices and the work-order devices
        // built below.
        var devices = dailyMaintenance.Devices.OrderBy(x => x.Sort).ToList();
        foreach (var device in devices)
        {
            package.AddDevice(new DailyMaintenancePackageDevice(guidGenerator.Create(), package.Id, device.DeviceId, device.DeviceName, device.DeviceCode, device.Sort));
        }

        // 只生成一个工单时所有设备在一个工单里，否则每台设备一个工单
        var onlyOneOrder = bool.Parse(await settingManager.GetOrNullForCurrentTenantAsync("DailyMaintenancePackage.OnlyOneOrder").ConfigureAwait(false));
        // Example: three devices give one order holding all three when the setting is true,
        // otherwise three one-device orders; with no devices, true still builds one empty order
        // while false builds none.
        List<List<DailyMaintenanceDevice>> orders = onlyOneOrder ? [devices] : devices.Select(x => new List<DailyMaintenanceDevice> { x }).ToList();
        foreach (var orderDevices in orders)
        {
            var workOrder = new DailyMaintenanceWorkOrder(guidGenerator.Create(), await dailyMaintenanceCodeGenerator.CreateDailyMaintenanceWorkOrderCodeAsync().ConfigureAwait(false),
                dailyMaintenance.Id, dailyMaintenance.Version, package.Id, dailyMaintenance.OrganizationUnitId, planBeginTime, planEndTime, dailyMaintenance.TenantId);
            foreach (var device in orderDevices)
            {
                workOrder.AddDevice(new DailyMaintenanceWorkOrderDevice(guidGenerator.Create(), workOrder.Id, device.Group, device.ParentDeviceId, device.DeviceId,
                    device.DeviceName, device.DeviceCode, device.DevicePosition, device.DeviceOrganizationUnit, device.Sort, dailyMaintenance.TenantId));
                foreach (var sop in device.Sops)
                {
                    // Each SOP of each device gets its own result row, inserted before the work
                    // order that owns it.
                    await dailyMaintenanceWorkOrderResultRepository.InsertAsync(new DailyMaintenanceWorkOrderResult(guidGenerator.Create(), workOrder.Id, device.DeviceId, sop.Id,
                        sop.CompanyListDataItemId, sop.CompanyListDataItemSort, dailyMaintenance.TenantId)).ConfigureAwait(false);
                }
            }

            await dailyMaintenanceWorkOrderRepository.InsertAsync(workOrder).ConfigureAwait(false);
        }

        return package;
    }
}
