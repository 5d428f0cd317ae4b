/*
 * Declares the application services for maintenance work orders, their devices and their team
 * workers. Each one extends the CRUD contract and uses a single DTO type for both create and
 * update. The work order service also adds actions named after the steps of handling an order, and
 * each action takes its own input type.
 */
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;

public interface IDailyMaintenanceWorkOrderAppService : ICrudAppService<DailyMaintenanceWorkOrderDto, Guid, DailyMaintenanceWorkOrderGetListInput,
    CreateUpdateDailyMaintenanceWorkOrderDto, CreateUpdateDailyMaintenanceWorkOrderDto>
{
    /// <summary>
    /// Takes the same input type as the paged list, so one filter object serves both the count and
    /// the page.
    /// </summary>
    Task<int> GetListCountAsync(DailyMaintenanceWorkOrderGetListInput input);
    /// <summary>
    /// Finds an order by maintenance package and device instead of by its own id.
    /// </summary>
    Task<DailyMaintenanceWorkOrderDto> GetByDeviceIdAsync(Guid packageId, Guid deviceId);
    Task<DailyMaintenanceWorkOrderDto> SubmitWorkOrderResultsAsync(SubmitWorkOrderDto input);
    Task TryCompleteAsync(DailyMaintenanceWorkOrderTryCompleteInput input);
    Task AssignAsync(DailyMaintenanceWorkOrderAssignInput input);
    Task GrabAsync(DailyMaintenanceWorkOrderGrabInput input);
    Task CooperateAsync(DailyMaintenanceWorkOrderCooperateInput input);
    Task QuitAsync(DailyMaintenanceWorkOrderQuitInput input);
    Task StopAsync(DailyMaintenanceWorkOrderStopInput input);
    Task ContinueAsync(DailyMaintenanceWorkOrderContinueInput input);
    Task ExecuteAsync(DailyMaintenanceWorkOrderExecuteInput input);
    Task CloseAsync(DailyMaintenanceWorkOrderCloseInput input);
    /// <summary>
    /// Takes only the work order id, unlike the other actions, and returns the order as a DTO.
    /// </summary>
    Task<DailyMaintenanceWorkOrderDto> ManualApplyForBorrowAsync(Guid id);
}

public interface IDailyMaintenanceWorkOrderDeviceAppService : ICrudAppService<DailyMaintenanceWorkOrderDeviceDto, Guid, DailyMaintenanceWorkOrderDeviceGetListInput,
    CreateUpdateDailyMaintenanceWorkOrderDeviceDto, CreateUpdateDailyMaintenanceWorkOrderDeviceDto>
{
    Task LinkWorkOrderAsync(CreateDailyMaintenanceWorkOrderDeviceLinkWorkOrderDto input);
}

public interface IDailyMaintenanceWorkOrderTeamWorkerAppService : ICrudAppService<DailyMaintenanceWorkOrderTeamWorkerDto, Guid, DailyMaintenanceWorkOrderTeamWorkerGetListInput,
    CreateUpdateDailyMaintenanceWorkOrderTeamWorkerDto, CreateUpdateDailyMaintenanceWorkOrderTeamWorkerDto>
{
}
