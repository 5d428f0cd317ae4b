/*
 * Computes a plan's next version string.
 */
namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances.Extensions;

public static class DailyMaintenanceVersionExtensions
{
    // 下一个版本，末位加一："1.0" 为 "1.1"；没有版本为 "1.0"
    public static string GetNextVersion(this string? version)
    {
        if (version.IsNullOrWhiteSpace())
        {
            return "1.0";
        }

        var parts = version!.Split('.');
        // Only the last part changes, so "1.9" gives "1.10"; a non-numeric last part makes
        // int.Parse throw.
        parts[^1] = (int.Parse(parts[^1]) + 1).ToString();
        return parts.JoinAsString(".");
    }
}
