/*
 * Wraps one integer that can be read and set.
 */
namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders
{
    public class OrderCountCacheItem
    {
        public int Value { set; get; }
    }
}
