/*
 * Holds one maintenance item for one plan device. The constructor fixes the owning plan, device
 * and tenant. The item and its sort are set afterwards through SetCompanyListDataItem, which the
 * draw-up job calls with the item's position in the model's item list.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances;

// 设备保养标准，一个保养项一条
public class DailyMaintenanceDeviceSop : Entity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; private set; }
    public Guid DailyMaintenanceId { get; private set; }
    public Guid DailyMaintenanceDeviceId { get; private set; }
    /// <summary>
    /// This stays Guid.Empty until SetCompanyListDataItem is called.
    /// </summary>
    public Guid CompanyListDataItemId { get; private set; }
    public int CompanyListDataItemSort { get; private set; }
    public int ProductTreeNodeSort { get; private set; }

    protected DailyMaintenanceDeviceSop()
    {
    }

    public DailyMaintenanceDeviceSop(Guid id, Guid dailyMaintenanceId, Guid dailyMaintenanceDeviceId, Guid? tenantId)
        : base(id)
    {
        DailyMaintenanceId = dailyMaintenanceId;
        DailyMaintenanceDeviceId = dailyMaintenanceDeviceId;
        TenantId = tenantId;
    }

    public void SetCompanyListDataItem(Guid companyListDataItemId, int companyListDataItemSort)
    {
        CompanyListDataItemId = companyListDataItemId;
        CompanyListDataItemSort = companyListDataItemSort;
    }
}
