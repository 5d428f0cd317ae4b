/*
 * Exposes create, read, update, delete and list endpoints for work-order device records through
 * the framework's CRUD service base, with each operation gated by its own permission policy.
 * Listing narrows the base query by optional id filters and substring matches on position and
 * organization unit. A separate transactional operation attaches a work order to an existing
 * device record, recording the current user and time, and skips work orders that are already
 * attached.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders.Dtos;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Guids;
using Volo.Abp.Timing;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;

public class DailyMaintenanceWorkOrderDeviceAppService : CrudAppService<
    DailyMaintenanceWorkOrderDevice, DailyMaintenanceWorkOrderDeviceDto, Guid, DailyMaintenanceWorkOrderDeviceGetListInput, CreateUpdateDailyMaintenanceWorkOrderDeviceDto, CreateUpdateDailyMaintenanceWorkOrderDeviceDto>,
    IDailyMaintenanceWorkOrderDeviceAppService
{
    /// <summary>
    /// Get and list share one policy name, so permission to read a single record also grants
    /// listing.
    /// </summary>
    protected override string GetPolicyName { get; set; } =
        "DailyMaintenanceManagement.DailyMaintenanceWorkOrderDevice";

    protected override string GetListPolicyName { get; set; } =
        "DailyMaintenanceManagement.DailyMaintenanceWorkOrderDevice";

    protected override string CreatePolicyName { get; set; } =
        "DailyMaintenanceManagement.DailyMaintenanceWorkOrderDevice.Create";

    protected override string UpdatePolicyName { get; set; } =
        "DailyMaintenanceManagement.DailyMaintenanceWorkOrderDevice.Update";

    protected override string DeletePolicyName { get; set; } =
        "DailyMaintenanceManagement.DailyMaintenanceWorkOrderDevice.Delete";

    /// <summary>
    /// The same repository instance is handed to the base class; it is kept here under its specific
    /// type for the linking operation.
    /// </summary>
    private readonly IDailyMaintenanceWorkOrderDeviceRepository _repository;

    public DailyMaintenanceWorkOrderDeviceAppService(IDailyMaintenanceWorkOrderDeviceRepository repository) : base(repository)
    {
        _repository = repository;
    }

    protected override async Task<IQueryable<DailyMaintenanceWorkOrderDevice>> CreateFilteredQueryAsync(
        DailyMaintenanceWorkOrderDeviceGetListInput input)
    {
        // Each filter applies only when its input is supplied: a null DeviceId or a blank
        // DevicePosition leaves that column unfiltered, while a DevicePosition of "A1" keeps rows
        // whose position contains "A1".
        return (await base.CreateFilteredQueryAsync(input))
            .WhereIf(input.DailyMaintenanceWorkOrderId.HasValue, x => x.DailyMaintenanceWorkOrderId == input.DailyMaintenanceWorkOrderId)
            .WhereIf(input.ParentDeviceId.HasValue, x => x.ParentDeviceId == input.ParentDeviceId)
            .WhereIf(input.DeviceId.HasValue, x => x.DeviceId == input.DeviceId)
            .WhereIf(!input.DevicePosition.IsNullOrWhiteSpace(), x => x.DevicePosition.Contains(input.DevicePosition))
            .WhereIf(!input.DeviceOrganizationUnit.IsNullOrWhiteSpace(), x => x.DeviceOrganizationUnit.Contains(input.DeviceOrganizationUnit))
            ;
    }
    
    [Authorize]
    [UnitOfWork(isTransactional: true)]
    public async Task LinkWorkOrderAsync(CreateDailyMaintenanceWorkOrderDeviceLinkWorkOrderDto input)
    {
        // Linking counts as an update, so the update policy is checked on top of the bare
        // Authorize attribute.
        await CheckPolicyAsync(UpdatePolicyName);
        var dailyMaintenanceWorkOrderDevice = await _repository.GetAsync(input.DailyMaintenanceWorkOrderDeviceId);
        // Duplicates are detected by WorkOrderId alone, so linking the same work order twice does
        // nothing the second time and issues no update.
        if (dailyMaintenanceWorkOrderDevice.WorkOrders.All(x => x.WorkOrderId != input.WorkOrderId))
        {
            // The link records who made it and when, taken from the current user and the framework
            // clock.
            dailyMaintenanceWorkOrderDevice.WorkOrders.Add(new DailyMaintenanceWorkOrderDeviceWorkOrder(
                input.DailyMaintenanceWorkOrderDeviceId, input.WorkOrderId, input.WorkOrderCode, CurrentUser.GetId(),
                CurrentUser.UserName, Clock.Now));
            await _repository.UpdateAsync(dailyMaintenanceWorkOrderDevice);
        }
    }
}
