/*
 * Holds a maintenance plan with its device models, devices, time strategies and bound articles.
 * Its state moves from DrawingUp to DrawnUp to Published, and CancelPublish returns it to DrawnUp.
 * DailyMaintenanceDrawUpJob calls CompleteDrawUp after it builds the device standards. The Set
 * methods replace child lists wholesale, while articles are added and removed one at a time.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances;

// 日常保养方案
public class DailyMaintenance : CreationAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; private set; }
    public string Code { get; private set; }
    public string Name { get; set; }
    public string? Description { get; set; }
    public Guid? OrganizationUnitId { get; set; }
    public DailyMaintenanceCronType CronType { get; private set; }
    public DailyMaintenanceState State { get; private set; }
    public DailyMaintenanceAuditState AuditState { get; private set; }
    public bool IsEnabled { get; private set; }
    public string? Version { get; private set; }
    public DateTime? BeginTime { get; private set; }
    public DateTime? EndTime { get; private set; }
    public List<DailyMaintenanceDeviceModel> DeviceModels { get; private set; } = [];
    public List<DailyMaintenanceDevice> Devices { get; private set; } = [];
    public List<DailyMaintenanceCron> Crons { get; private set; } = [];
    public List<DailyMaintenanceArticle> Articles { get; private set; } = [];

    /// <summary>
    /// DailyMaintenanceManager uses this parameterless constructor when it rebuilds a plan from a
    /// snapshot, because its JSON options invoke non-public parameterless constructors.
    /// </summary>
    protected DailyMaintenance()
    {
    }

    /// <summary>
    /// Code may be null here and set later through SetCode. State and AuditState start at None,
    /// IsEnabled at false and Version at null.
    /// </summary>
    public DailyMaintenance(Guid id, string? code, string name, DailyMaintenanceCronType cronType, string? description, Guid? organizationUnitId, Guid? tenantId)
        : base(id)
    {
        Code = code;
        Name = name;
        CronType = cronType;
        Description = description;
        OrganizationUnitId = organizationUnitId;
        TenantId = tenantId;
    }

    public void SetCode(string code) => Code = code;

    public void SetVersion(string version) => Version = version;

    public void SetBeginEndTimes(DateTime? beginTime, DateTime? endTime)
    {
        BeginTime = beginTime;
        EndTime = endTime;
    }

    public void Enable() => IsEnabled = true;

    public void Disable() => IsEnabled = false;

    // 编制中，后台任务完成后为已编制
    public void DrawUp() => State = DailyMaintenanceState.DrawingUp;

    public void CompleteDrawUp() => State = DailyMaintenanceState.DrawnUp;

    public void Publish() => State = DailyMaintenanceState.Published;

    public void CancelPublish() => State = DailyMaintenanceState.DrawnUp;

    /// <summary>
    /// Clears and refills the existing list instead of assigning a new one, so earlier contents are
    /// dropped and the property keeps its list instance.
    /// </summary>
    public void SetDevices(List<DailyMaintenanceDevice> devices)
    {
        Devices.Clear();
        Devices.AddRange(devices);
    }

    public void SetDeviceModels(List<DailyMaintenanceDeviceModel> deviceModels)
    {
        DeviceModels.Clear();
        DeviceModels.AddRange(deviceModels);
    }

    public void SetCrons(List<DailyMaintenanceCron> crons)
    {
        Crons.Clear();
        Crons.AddRange(crons);
    }

    /// <summary>
    /// Adding an article that is already bound does nothing, so each ArticleId appears at most
    /// once; the new entry is tied to this plan's Id.
    /// </summary>
    public void AddArticle(Guid articleId, string articleTitle)
    {
        if (Articles.All(x => x.ArticleId != articleId))
        {
            Articles.Add(new DailyMaintenanceArticle(Id, articleId, articleTitle));
        }
    }

    /// <summary>
    /// Removing an article that is not bound does nothing.
    /// </summary>
    public void RemoveArticle(Guid articleId) => Articles.RemoveAll(x => x.ArticleId == articleId);
}
