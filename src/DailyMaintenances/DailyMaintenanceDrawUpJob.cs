/*
 * Builds maintenance standards for every device of a plan, marks the plan drawn up and saves both
 * in one update.
 */
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances.JobArgs;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances;

// 编制：每台设备按其机种的保养项生成保养标准，完成后方案为已编制
public class DailyMaintenanceDrawUpJob(IDailyMaintenanceRepository dailyMaintenanceRepository, IGuidGenerator guidGenerator)
    : AsyncBackgroundJob<DailyMaintenanceDrawUpArgs>, ITransientDependency
{
    public override async Task ExecuteAsync(DailyMaintenanceDrawUpArgs args)
    {
        var dailyMaintenance = await dailyMaintenanceRepository.GetAsync(args.DailyMaintenanceId).ConfigureAwait(false);
        foreach (var device in dailyMaintenance.Devices)
        {
            // Uses the first model entry with the device's model id; if there is none, the item
            // list is empty and the device is skipped.
            var itemIds = dailyMaintenance.DeviceModels.FirstOrDefault(x => x.DeviceModelId == device.DeviceModelId)?.GetCompanyListDataItemIds() ?? [];
            for (var i = 0; i < itemIds.Count; i++)
            {
                // Existing items are kept and not duplicated, so a rerun adds only the missing
                // ones. Sort is the position in the full list: for items A, B, C where B already
                // exists, A is added at 0 and C at 2.
                if (device.Sops.Any(x => x.CompanyListDataItemId == itemIds[i]))
                {
                    continue;
                }

                var sop = new DailyMaintenanceDeviceSop(guidGenerator.Create(), dailyMaintenance.Id, device.Id, dailyMaintenance.TenantId);
                sop.SetCompanyListDataItem(itemIds[i], i);
                device.AddSop(sop);
            }
        }

        dailyMaintenance.CompleteDrawUp();
        await dailyMaintenanceRepository.UpdateAsync(dailyMaintenance).ConfigureAwait(false);
    }
}
