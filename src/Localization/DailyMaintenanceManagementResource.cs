namespace Jalrinix.DailyMaintenanceManagement.Localization;

/// <summary>
/// 日常维保模块的本地化资源
/// </summary>
public class DailyMaintenanceManagementResource
{
}
