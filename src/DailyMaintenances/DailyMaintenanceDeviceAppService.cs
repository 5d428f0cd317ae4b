/*
 * Serves create, read, update, delete and list calls for the devices listed under a daily
 * maintenance plan, each guarded by the permission names set below. Listing uses the inherited
 * query and narrows it to one plan when a plan id is given. Creation checks the create permission,
 * builds the entity with one child row per given Sop, inserts it with an immediate save and
 * returns it mapped as a list-output DTO.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.EquipmentManagement.Devices;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances.Dtos;
using Jalrinix.AssetManagement.Assets;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances;

/// <summary>
/// 设备保养服务
/// </summary>
public class DailyMaintenanceDeviceAppService : CrudAppService<DailyMaintenanceDevice, DailyMaintenanceDeviceDto, Guid, DailyMaintenanceDeviceGetListInput, CreateDailyMaintenanceDeviceDto, UpdateDailyMaintenanceDeviceDto>, IDailyMaintenanceDeviceAppService
{
    private readonly IDailyMaintenanceRepository _dailyMaintenanceRepository;
    private readonly IDailyMaintenanceDeviceRepository _dailyMaintenanceDeviceRepository;
    private readonly IDeviceAppService _deviceAppService;
    private readonly IAssetAppService _assetAppService;

    /// <summary>
    /// Reading a single entry and listing share one permission, while create, update and delete
    /// each need their own child permission.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceDevice";
    protected override string GetListPolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceDevice";
    protected override string CreatePolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceDevice.Create";
    protected override string UpdatePolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceDevice.Update";
    protected override string DeletePolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceDevice.Delete";

    /// <summary>
    /// The device repository goes to the base class, so the inherited get, list, update and delete
    /// work against it, and is also kept for the explicit insert in CreateAsync.
    /// </summary>
    public DailyMaintenanceDeviceAppService(IDailyMaintenanceRepository dailyMaintenanceRepository, IDailyMaintenanceDeviceRepository dailyMaintenanceDeviceRepository, IDeviceAppService deviceAppService, IAssetAppService assetAppService)
        : base(dailyMaintenanceDeviceRepository)
    {
        _dailyMaintenanceRepository = dailyMaintenanceRepository;
        _dailyMaintenanceDeviceRepository = dailyMaintenanceDeviceRepository;
        _assetAppService = assetAppService;
        _deviceAppService = deviceAppService;
    }

    protected override async Task<IQueryable<DailyMaintenanceDevice>> CreateFilteredQueryAsync(DailyMaintenanceDeviceGetListInput input)
    {
        // With no plan id given, the list is not narrowed and spans every plan visible to the
        // caller.
        return (await base.CreateFilteredQueryAsync(input)).WhereIf(input.DailyMaintenanceId.HasValue, x => x.DailyMaintenanceId == input.DailyMaintenanceId);
    }

    public override async Task<DailyMaintenanceDeviceDto> CreateAsync(CreateDailyMaintenanceDeviceDto input)
    {
        // The permission is checked before any mapping, so an unauthorized caller triggers no
        // entity or Sop construction.
        await CheckCreatePolicyAsync();

        var entity = await MapToEntityAsync(input);
        // Passing true saves at once, so the stored entity is what gets mapped into the returned
        // DTO.
        await _dailyMaintenanceDeviceRepository.InsertAsync(entity, true);
        return await MapToGetListOutputDtoAsync(entity);
    }

    /// <summary>
    /// Sops must not be null here, or the loop throws; an empty collection yields an entity with no
    /// Sop rows.
    /// </summary>
    protected override async Task<DailyMaintenanceDevice> MapToEntityAsync(CreateDailyMaintenanceDeviceDto createInput)
    {
        var entity = await base.MapToEntityAsync(createInput);
        //创建设备保养标准
        foreach (var sop in createInput.Sops)
        {
            // Each procedure row carries the parent's plan id and entity id, so the entity must
            // already have both from the base mapping; a fresh Guid per row keeps rows distinct
            // even when two given procedures are identical.
            var dailyMaintenanceDeviceSop = new DailyMaintenanceDeviceSop(GuidGenerator.Create(), entity.DailyMaintenanceId, entity.Id, CurrentTenant.Id);
            // Copies the given Sop's values onto the row already built with the parent's ids.
            ObjectMapper.Map(sop, dailyMaintenanceDeviceSop);
            entity.AddSop(dailyMaintenanceDeviceSop);
        }
        return entity;
    }
}
