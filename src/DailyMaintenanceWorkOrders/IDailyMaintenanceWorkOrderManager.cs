/*
 * Records a borrow process on a work order by appending an operate record that gets a newly
 * generated id.
 */
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;

public interface IDailyMaintenanceWorkOrderManager
{
    // 记录借机流程
    Task RecordBorrowReturnAsync(DailyMaintenanceWorkOrder workOrder, Guid operatorId, DateTime operateTime, string reason, Guid processInstanceId,
        string processInstanceCode, string remark);
}

public class DailyMaintenanceWorkOrderManager(IGuidGenerator guidGenerator) : IDailyMaintenanceWorkOrderManager, ITransientDependency
{
    public Task RecordBorrowReturnAsync(DailyMaintenanceWorkOrder workOrder, Guid operatorId, DateTime operateTime, string reason, Guid processInstanceId,
        string processInstanceCode, string remark)
    {
        // The record is always typed Borrow, so GetBorrowProcessInstanceId sees the newest call.
        // Nothing is saved here, so the caller must persist the work order for the record to be
        // stored.
        workOrder.AddOperateRecord(new DailyMaintenanceWorkOrderOperateRecord(guidGenerator.Create(), workOrder.Id, DailyMaintenanceWorkOrderOperateType.Borrow,
            operatorId, operateTime, reason, processInstanceId, processInstanceCode, remark));
        return Task.CompletedTask;
    }
}
