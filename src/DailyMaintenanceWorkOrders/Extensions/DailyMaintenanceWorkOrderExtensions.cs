using Volo.Abp.Data;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders.Extensions;

public static class DailyMaintenanceWorkOrderExtensions
{
    /// <summary>
    /// 最近一次借机流程的Id，没有借机为 null
    /// </summary>
    public static Guid? GetBorrowProcessInstanceId(this DailyMaintenanceWorkOrder workOrder)
        => workOrder.OperateRecords.LastOrDefault(x => x.OperateType == DailyMaintenanceWorkOrderOperateType.Borrow)?.ProcessInstanceId;

    /// <summary>
    /// 已借机，由资产模块的借机流程写入扩展属性
    /// </summary>
    public static bool IsBorrow(this DailyMaintenanceWorkOrder workOrder) => workOrder.GetProperty<bool>("IsBorrow");

    /// <summary>
    /// 已归还，由资产模块的借机流程写入扩展属性
    /// </summary>
    public static bool IsReturn(this DailyMaintenanceWorkOrder workOrder) => workOrder.GetProperty<bool>("IsReturn");
}
