/*
 * Reads a work order's borrow state: the process id comes from the last Borrow entry in its
 * operate records, in list order, and the borrow and return flags come from its extra properties.
 */
using Volo.Abp.Data;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders.Extensions;

public static class DailyMaintenanceWorkOrderExtensions
{
    // 最近一次借机流程的Id，没有借机为 null
    public static Guid? GetBorrowProcessInstanceId(this DailyMaintenanceWorkOrder workOrder)
        => workOrder.OperateRecords.LastOrDefault(x => x.OperateType == DailyMaintenanceWorkOrderOperateType.Borrow)?.ProcessInstanceId;

    // 已借机，由资产模块的借机流程写入扩展属性
    public static bool IsBorrow(this DailyMaintenanceWorkOrder workOrder) => workOrder.GetProperty<bool>("IsBorrow");

    // 已归还，由资产模块的借机流程写入扩展属性
    public static bool IsReturn(this DailyMaintenanceWorkOrder workOrder) => workOrder.GetProperty<bool>("IsReturn");
}
