/*
 * Payload that pairs a tenant id with a daily maintenance id.
 */
namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances.JobArgs;

public class DailyMaintenanceDrawUpArgs
{
    public Guid TenantId { get; set; }
    public Guid DailyMaintenanceId { get; set; }
}
