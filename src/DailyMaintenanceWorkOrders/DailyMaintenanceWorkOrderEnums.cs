/*
 * Work-order lifecycle states and the kinds of entry written to a work order's operation log.
 */
namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;

// 工单状态，数值由客户端传入，顺序不能改变：大于处理中的为已结束
public enum DailyMaintenanceWorkOrderState
{
    Created = 0,
    Unassigned = 1,
    Pending = 2,
    PauseInProgress = 3,
    WorkInProgress = 4,
    Completed = 5,
    Closed = 6
}

public enum DailyMaintenanceWorkOrderOperateType
{
    Assign = 0,
    Stop = 1,
    Close = 2,
    Borrow = 3
}
