/*
 * Defines the module's package and work-order switches, each with a default of off.
 */
using Volo.Abp.Settings;

namespace Jalrinix.DailyMaintenanceManagement.Settings;

public class DailyMaintenanceManagementSettingDefinitionProvider : SettingDefinitionProvider
{
    public override void Define(ISettingDefinitionContext context)
    {
        // The defaults are the text "false" because DailyMaintenanceSettingManager reads values
        // with bool.Parse. Any stored value must stay "true" or "false", and these names must
        // match the strings used there.
        context.Add(
            new SettingDefinition("DailyMaintenancePackage.AutoAffirm", "false"),
            new SettingDefinition("DailyMaintenancePackage.OnlyOneOrder", "false"),
            new SettingDefinition("DailyMaintenanceWorkOrder.AutoDispatch", "false"),
            new SettingDefinition("DailyMaintenanceWorkOrder.AutoBorrow", "false"),
            new SettingDefinition("DailyMaintenanceWorkOrder.Borrow", "false"),
            new SettingDefinition("DailyMaintenanceWorkOrder.StartAfterBorrow", "false"),
            new SettingDefinition("DailyMaintenanceWorkOrder.CompleteAfterReturn", "false"));
    }
}
