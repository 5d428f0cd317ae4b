/*
 * Holds the outcome of one checklist item for one device on one work order, plus its attached
 * files and spare parts. A result starts in state None with empty values. It becomes Ok or NotOk
 * only through Submit, which also stamps the completion time. Attachments can carry free-form
 * extra properties through ABP's extra-property dictionary.
 */
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrderResults;

public enum DailyMaintenanceWorkOrderResultState
{
    /// <summary>
    /// Default for a freshly built result; Submit never sets it back.
    /// </summary>
    None = 0,
    Ok = 1,
    NotOk = 2
}

// 工单结果：工单中一台设备的一个保养项
public class DailyMaintenanceWorkOrderResult : AggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; private set; }
    public Guid DailyMaintenanceWorkOrderId { get; private set; }
    public Guid DeviceId { get; private set; }
    public Guid DailyMaintenanceDeviceSopId { get; private set; }
    public Guid CompanyListDataItemId { get; private set; }
    public int CompanyListDataItemSort { get; private set; }
    public DailyMaintenanceWorkOrderResultState State { get; private set; }
    public double? SetValue { get; private set; }
    public string? SetText { get; private set; }
    public bool? IsOk { get; private set; }
    public DateTime? CompleteTime { get; private set; }
    /// <summary>
    /// Both child lists start empty, and this aggregate has no method that adds spare parts.
    /// </summary>
    public List<DailyMaintenanceWorkOrderResultAttachment> Attachments { get; private set; } = [];
    public List<DailyMaintenanceWorkOrderResultSparePart> SpareParts { get; private set; } = [];

    protected DailyMaintenanceWorkOrderResult()
    {
    }

    public DailyMaintenanceWorkOrderResult(Guid id, Guid dailyMaintenanceWorkOrderId, Guid deviceId, Guid dailyMaintenanceDeviceSopId, Guid companyListDataItemId,
        int companyListDataItemSort, Guid? tenantId)
        : base(id)
    {
        DailyMaintenanceWorkOrderId = dailyMaintenanceWorkOrderId;
        DeviceId = deviceId;
        DailyMaintenanceDeviceSopId = dailyMaintenanceDeviceSopId;
        CompanyListDataItemId = companyListDataItemId;
        CompanyListDataItemSort = companyListDataItemSort;
        TenantId = tenantId;
    }

    /// <summary>
    /// Appends without removing duplicates; the attachment's result id is set by its own
    /// constructor and not checked here.
    /// </summary>
    public void AddAttachment(DailyMaintenanceWorkOrderResultAttachment attachment) => Attachments.Add(attachment);

    /// <summary>
    /// Overwrites any earlier submission: a second call replaces all three values and moves
    /// CompleteTime to the new local time.
    /// </summary>
    public void Submit(double? setValue, string? setText, bool? isOk)
    {
        SetValue = setValue;
        SetText = setText;
        IsOk = isOk;
        CompleteTime = DateTime.Now;
        // Only an explicit true counts as Ok; false and null both give NotOk, so Submit(3.5, null,
        // null) yields NotOk.
        State = isOk == true ? DailyMaintenanceWorkOrderResultState.Ok : DailyMaintenanceWorkOrderResultState.NotOk;
    }
}

public class DailyMaintenanceWorkOrderResultAttachment : Entity<Guid>, IHasExtraProperties
{
    public Guid DailyMaintenanceWorkOrderResultId { get; private set; }
    public string FileToken { get; private set; }
    public string FileName { get; set; }
    public long? FileSize { get; set; }
    public ExtraPropertyDictionary ExtraProperties { get; private set; } = new();

    protected DailyMaintenanceWorkOrderResultAttachment()
    {
    }

    public DailyMaintenanceWorkOrderResultAttachment(Guid id, Guid dailyMaintenanceWorkOrderResultId, string fileToken, string fileName, long? fileSize)
        : base(id)
    {
        DailyMaintenanceWorkOrderResultId = dailyMaintenanceWorkOrderResultId;
        FileToken = fileToken;
        FileName = fileName;
        FileSize = fileSize;
    }

    /// <summary>
    /// Stores the value under the given name in ExtraProperties through ABP's SetProperty
    /// extension.
    /// </summary>
    public void SetExtraProperty(string name, object? value) => this.SetProperty(name, value);
}

public class DailyMaintenanceWorkOrderResultSparePart : Entity<Guid>
{
    public Guid DailyMaintenanceWorkOrderResultId { get; private set; }
    public string SparePartName { get; private set; }
    public double Quantity { get; private set; }

    protected DailyMaintenanceWorkOrderResultSparePart()
    {
    }
}
