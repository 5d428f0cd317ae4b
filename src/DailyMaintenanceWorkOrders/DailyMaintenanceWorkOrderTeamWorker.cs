/*
 * Helper on a work order, identified by executor id. RemoveTeamWorker deletes every row with that
 * id, and AddTeamWorker does not stop the same executor being added twice.
 */
using Volo.Abp.Domain.Entities;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;

// 工单协作人
public class DailyMaintenanceWorkOrderTeamWorker : Entity<Guid>
{
    public Guid DailyMaintenanceWorkOrderId { get; private set; }
    public Guid Executor { get; private set; }
    public string ExecutorName { get; private set; }

    protected DailyMaintenanceWorkOrderTeamWorker()
    {
    }

    public DailyMaintenanceWorkOrderTeamWorker(Guid id, Guid dailyMaintenanceWorkOrderId, Guid executor, string executorName)
        : base(id)
    {
        DailyMaintenanceWorkOrderId = dailyMaintenanceWorkOrderId;
        Executor = executor;
        ExecutorName = executorName;
    }
}
