namespace Jalrinix.DailyMaintenanceManagement.Localization;

// 日常维保模块的本地化资源
public class DailyMaintenanceManagementResource
{
}
