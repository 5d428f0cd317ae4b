/*
 * Carries the package and work-order switches as booleans, one property per setting defined under
 * the DailyMaintenancePackage. and DailyMaintenanceWorkOrder. names.
 */
namespace Jalrinix.DailyMaintenanceManagement.Settings.Dtos;

public class DailyMaintenancePackageSettingDto
{
    public bool AutoAffirm { get; set; }
    public bool OnlyOneOrder { get; set; }
}

public class DailyMaintenanceWorkOrderSettingDto
{
    public bool AutoDispatch { get; set; }
    public bool AutoBorrow { get; set; }
    public bool Borrow { get; set; }
    public bool StartAfterBorrow { get; set; }
    public bool CompleteAfterReturn { get; set; }
}
