/*
 * Registers the AutoMapper maps between the module's entities and their DTOs: entity-to-DTO maps
 * for reads, and DTO-to-entity maps for create and update input. Each map's MemberList choice
 * decides which side is checked when the module loads these maps with validation on, so every
 * unmatched member on that side must be ignored or matched by name. Members ignored on output DTOs
 * are left at their defaults by the mapper. For the cron DTO, each non-empty comma piece of
 * DeviceIds goes through Guid.Parse, so a piece that is not a GUID throws while mapping.
 */
using System;
using System.Linq;
using AutoMapper;
using Volo.Abp.AutoMapper;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenancePackages;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenancePackages.Dtos;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances.Dtos;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrderResults;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrderResults.Dtos;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders.Dtos;

namespace Jalrinix.DailyMaintenanceManagement
{
    public class DailyMaintenanceManagementApplicationAutoMapperProfile : AutoMapper.Profile
    {
        public DailyMaintenanceManagementApplicationAutoMapperProfile()
        {
            //日常保养
            CreateMap<DailyMaintenance, DailyMaintenanceDto>();
            // MemberList.Source makes validation require every member of the input DTO to land on
            // an entity member, while entity members the DTO lacks are not checked.
            CreateMap<CreateDailyMaintenanceDto, DailyMaintenance>(MemberList.Source);
            CreateMap<UpdateDailyMaintenanceDto, DailyMaintenance>(MemberList.Source);

            CreateMap<DailyMaintenanceArticle, DailyMaintenanceArticleDto>();

            //机种
            CreateMap<DailyMaintenanceDeviceModel, DailyMaintenanceDeviceModelDto>();

            //设备
            CreateMap<DailyMaintenanceDevice, DailyMaintenanceDeviceDto>();
            // MemberList.Destination checks every device member instead, so the ones the create
            // input does not set (key, tenant, creation time, state and the SOP collection) are
            // ignored explicitly; without these Ignore calls validation would fail.
            CreateMap<CreateDailyMaintenanceDeviceDto, DailyMaintenanceDevice>(MemberList.Destination)
                .Ignore(x => x.CreationTime)
                .Ignore(x => x.Id)
                .Ignore(x => x.TenantId)
                .Ignore(x => x.State)
                .Ignore(x => x.Sops);
            CreateMap<UpdateDailyMaintenanceDeviceDto, DailyMaintenanceDevice>(MemberList.Source);

            CreateMap<DailyMaintenanceDeviceSop, DailyMaintenanceDeviceSopDto>();
            CreateMap<CreateDailyMaintenanceDeviceSopDto, DailyMaintenanceDeviceSop>(MemberList.Source);
            CreateMap<UpdateDailyMaintenanceDeviceSopDto, DailyMaintenanceDeviceSop>(MemberList.Source);

            // DeviceIds is stored as one comma-joined string; empty pieces are skipped.
            CreateMap<DailyMaintenanceCron, DailyMaintenanceCronDto>()
                .ForMember(x => x.DeviceIds, x => x.MapFrom(d => d.DeviceIds.Split(",", StringSplitOptions.RemoveEmptyEntries)
                                                                            .Select(Guid.Parse)
                                                                            .ToList()));

            //保养包
            CreateMap<DailyMaintenancePackage, DailyMaintenancePackageDto>()
                .Ignore(x => x.DailyMaintenance);
            CreateMap<CreateDailyMaintenancePackageDto, DailyMaintenancePackage>(MemberList.Source);
            CreateMap<UpdateDailyMaintenancePackageDto, DailyMaintenancePackage>(MemberList.Source);

            CreateMap<DailyMaintenancePackageDevice, DailyMaintenancePackageDeviceDto>();
            CreateMap<CreateDailyMaintenancePackageDeviceDto, DailyMaintenancePackageDevice>(MemberList.Source);
            CreateMap<UpdateDailyMaintenancePackageDeviceDto, DailyMaintenancePackageDevice>(MemberList.Source);

            //工单
            CreateMap<DailyMaintenanceWorkOrderTeamWorker, DailyMaintenanceWorkOrderTeamWorkerDto>();
            // One input DTO serves both create and update for team workers, as with the other
            // CreateUpdate maps below.
            CreateMap<CreateUpdateDailyMaintenanceWorkOrderTeamWorkerDto, DailyMaintenanceWorkOrderTeamWorker>(MemberList.Source);

            // Results is excluded from this map and stays at its default after mapping.
            CreateMap<DailyMaintenanceWorkOrderDevice, DailyMaintenanceWorkOrderDeviceDto>()
                .Ignore(x => x.Results);

            CreateMap<DailyMaintenanceWorkOrderDeviceWorkOrder, DailyMaintenanceWorkOrderDeviceLinkWorkOrderDto>();
            CreateMap<CreateUpdateDailyMaintenanceWorkOrderDeviceDto, DailyMaintenanceWorkOrderDevice>(MemberList.Source);

            // MemberList.None turns validation off for this map, so DTO members without a match
            // simply stay at their defaults; the Ignores keep the three listed members from being
            // mapped even if a source member of the same name exists.
            CreateMap<DailyMaintenanceWorkOrder, DailyMaintenanceWorkOrderDto>(MemberList.None)
                .Ignore(x => x.ProcessTaskDtos)
                .Ignore(x => x.HistoryAuditors)
                .Ignore(x => x.IsTimeOut);
            CreateMap<CreateUpdateDailyMaintenanceWorkOrderDto, DailyMaintenanceWorkOrder>(MemberList.Source);

            // The nested SOP on the result DTO is not mapped and stays at its default.
            CreateMap<DailyMaintenanceWorkOrderResult, DailyMaintenanceWorkOrderResultDto>()
                .Ignore(x => x.DailyMaintenanceDeviceSop);
            CreateMap<CreateUpdateDailyMaintenanceWorkOrderResultDto, DailyMaintenanceWorkOrderResult>(MemberList.Source);

            CreateMap<DailyMaintenanceWorkOrderResultSparePart, DailyMaintenanceWorkOrderResultSparePartDto>();
            CreateMap<CreateUpdateDailyMaintenanceWorkOrderResultSparePartDto, DailyMaintenanceWorkOrderResultSparePart>(MemberList.Source);

            CreateMap<DailyMaintenanceSnapshot, DailyMaintenanceSnapshotDto>();
            CreateMap<CreateUpdateDailyMaintenanceSnapshotDto, DailyMaintenanceSnapshot>(MemberList.Source);

            CreateMap<DailyMaintenanceWorkOrderOperateRecord, DailyMaintenanceWorkOrderOperateRecordDto>();

            CreateMap<DailyMaintenanceWorkOrderDeviceExecutor, DailyMaintenanceWorkOrderDeviceExecutorDto>();
            
            CreateMap<DailyMaintenanceWorkOrderResultAttachment, DailyMaintenanceWorkOrderResultAttachmentDto>();
        }
    }
}
