/*
 * Carries the tenant and the timestamp for a work-order statistics update.
 */
namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;

public class DailyMaintenanceWorkOrderUpdateStatisticArgs
{
    public Guid? TenantId { get; set; }
    public DateTime StatisticTime { get; set; }
}
