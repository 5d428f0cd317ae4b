// Stand-in for the maker's equipment and asset modules, which are not available here: devices and
// their assets come from Data/devices.json; a borrow starts a process in the workflow stand-in.
using System.Text.Json;
using Jalrinix.AbpFlowable;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Modularity;

namespace Jalrinix.EquipmentManagement.Devices
{
    public class DeviceDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = "";
        public string Code { get; set; } = "";
        public Guid? AssetId { get; set; }
    }

    public class AssetDto
    {
        public string? PlaceOfStorage { get; set; }
        public Guid? ManageOrganizationUnitId { get; set; }
    }

    public class DeviceWithAssetDto
    {
        public DeviceDto Device { get; set; } = new();
        public AssetDto Asset { get; set; } = new();
    }

    public interface IDeviceAppService
    {
        Task<DeviceWithAssetDto> GetDeviceWithAssetAsync(Guid deviceId);
        Task<List<Guid>> GetAssetIdsAsync(List<Guid> deviceIds);
    }

    public class DeviceAppService : IDeviceAppService, ISingletonDependency
    {
        private readonly List<DeviceWithAssetDto> _devices = JsonSerializer.Deserialize<List<DeviceWithAssetDto>>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "devices.json")), JsonSerializerOptions.Web)!;

        public Task<DeviceWithAssetDto> GetDeviceWithAssetAsync(Guid deviceId)
            => Task.FromResult(_devices.FirstOrDefault(x => x.Device.Id == deviceId) ?? throw new EntityNotFoundException(typeof(DeviceDto), deviceId));

        public Task<List<Guid>> GetAssetIdsAsync(List<Guid> deviceIds)
            => Task.FromResult(_devices.Where(x => deviceIds.Contains(x.Device.Id) && x.Device.AssetId.HasValue).Select(x => x.Device.AssetId!.Value).ToList());
    }
}

namespace Jalrinix.AssetManagement
{
    public class AssetManagementAbpFlowableBorrowReturnModule : AbpModule
    {
    }
}

namespace Jalrinix.AssetManagement.Assets
{
    public interface IAssetAppService
    {
    }

    public class AssetAppService : IAssetAppService, ITransientDependency
    {
    }
}

namespace Jalrinix.AssetManagement.BorrowAndReturns
{
    public class FlowableProcessInstanceDto
    {
        public string ProcessInstanceId { get; set; } = "";
        public string ProcessInstanceCode { get; set; } = "";
    }

    public interface IBorrowAbpFlowableHelper
    {
        Task<FlowableProcessInstanceDto> StartAssetBorrowFlowInstanceAsync(List<Guid> assetIds, string businessType, string businessId, string title,
            Guid applicantId, Guid organizationUnitId, DateTime beginTime, DateTime endTime);
    }

    // The borrow process's first task is the applicant's.
    public class BorrowAbpFlowableHelper(ProcessInstanceStore store) : IBorrowAbpFlowableHelper, ITransientDependency
    {
        public Task<FlowableProcessInstanceDto> StartAssetBorrowFlowInstanceAsync(List<Guid> assetIds, string businessType, string businessId, string title,
            Guid applicantId, Guid organizationUnitId, DateTime beginTime, DateTime endTime)
        {
            var instance = store.Start(businessId, businessType, title, applicantId.ToString());
            return Task.FromResult(new FlowableProcessInstanceDto { ProcessInstanceId = instance.Id.ToString(), ProcessInstanceCode = instance.Code });
        }
    }
}
