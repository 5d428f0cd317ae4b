/*
 * Records which devices of one model a plan covers and which maintenance items apply to them, both
 * as comma-joined id strings.
 */
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances;

// 方案机种，设备和保养项以逗号连接保存
public class DailyMaintenanceDeviceModel : Entity, IHasExtraProperties
{
    public Guid DailyMaintenanceId { get; private set; }
    public string? DeviceModelCode { get; private set; }
    public Guid DeviceModelId { get; private set; }
    public string DeviceModelName { get; private set; }
    public string DeviceIds { get; private set; } = "";
    public string CompanyListDataItemIds { get; private set; } = "";
    public ExtraPropertyDictionary ExtraProperties { get; set; } = new();

    protected DailyMaintenanceDeviceModel()
    {
    }

    public DailyMaintenanceDeviceModel(Guid dailyMaintenanceId, string? deviceModelCode, Guid deviceModelId, string deviceModelName)
    {
        DailyMaintenanceId = dailyMaintenanceId;
        DeviceModelCode = deviceModelCode;
        DeviceModelId = deviceModelId;
        DeviceModelName = deviceModelName;
    }

    /// <summary>
    /// An empty collection gives an empty string.
    /// </summary>
    public void SetDeviceIds(ICollection<Guid> deviceIds) => DeviceIds = deviceIds.JoinAsString(",");

    public void SetCompanyListDataItemIds(ICollection<Guid> companyListDataItemIds) => CompanyListDataItemIds = companyListDataItemIds.JoinAsString(",");

    /// <summary>
    /// Splitting drops empty entries, so "" gives an empty list, and a malformed entry makes
    /// Guid.Parse throw. The stored order is kept and becomes each standard's sort in the draw-up
    /// job: for "A,B", A gets 0 and B gets 1.
    /// </summary>
    public List<Guid> GetCompanyListDataItemIds() => CompanyListDataItemIds.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToList();
}
