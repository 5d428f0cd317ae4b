/*
 * Application service for daily maintenance plans. The generic create is blocked, so plans are
 * created through draw-up instead. Draw-up loads or creates a plan, attaches freshly built device,
 * device-model and cron children, and commits in its own transaction. It then queues a background
 * job keyed by tenant and plan id. Update, soft delete, publish, manual triggers, article binding
 * and snapshot backfill each load the plan, call one domain method and save it. Every single or
 * list DTO passes through one sort helper, so devices and SOP items always come back in the same
 * order.
 */
using Jalrinix.DailyMaintenanceManagement.DailyMaintenancePackages;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances.Dtos;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances.Extensions;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances.JobArgs;
using Jalrinix.DeviceManagement.CodeGenerator;
using Jalrinix.EquipmentManagement.Devices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Linq;
using Volo.Abp.Threading;
using Volo.Abp.Uow;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances
{
    /// <summary>
    /// Builds on the generic ABP CRUD service, but overrides every CRUD entry point so that each
    /// one checks its own policy and uses the custom repository queries. The primary constructor
    /// parameters are copied into the private fields below.
    /// </summary>
    public class DailyMaintenanceAppService(
        IDailyMaintenanceRepository dailyMaintenanceRepository,
        IDailyMaintenanceCodeGenerator dailyMaintenanceCodeGenerator,
        IDailyMaintenancePackageRepository dailyMaintenancePackageRepository,
        IDailyMaintenancePackageManager dailyMaintenancePackageManager,
        IDeviceAppService deviceAppService,
        IBackgroundJobManager backgroundJobManager,
        IDailyMaintenanceManager dailyMaintenanceManager,
        IDailyMaintenanceSnapshotRepository dailyMaintenanceSnapshotRepository) :
        CrudAppService<
            DailyMaintenance,
            DailyMaintenanceDto,
            Guid,
            DailyMaintenanceGetListInput,
            CreateDailyMaintenanceDto,
            UpdateDailyMaintenanceDto>(dailyMaintenanceRepository),
        IDailyMaintenanceAppService
    {
        /// <summary>
        /// The repository is also passed to the base class. It is kept here under its specific
        /// interface so the filtered list, count and queryable calls are available.
        /// </summary>
        private readonly IDailyMaintenanceRepository _dailyMaintenanceRepository = dailyMaintenanceRepository;
        /// <summary>
        /// Used only when a new plan is drawn up with a blank code.
        /// </summary>
        private readonly IDailyMaintenanceCodeGenerator _dailyMaintenanceCodeGenerator = dailyMaintenanceCodeGenerator;
        /// <summary>
        /// Reading a single plan and listing plans share the same base policy. Create, update and
        /// delete use the names with a suffix, and the overrides below check these explicitly
        /// through CheckPolicyAsync.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenance";
        protected override string GetListPolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenance";
        protected override string CreatePolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenance.Create";
        protected override string UpdatePolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenance.Update";
        protected override string DeletePolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenance.Delete";

        private readonly IDailyMaintenancePackageRepository _dailyMaintenancePackageRepository = dailyMaintenancePackageRepository;
        private readonly IDailyMaintenancePackageManager _dailyMaintenancePackageManager = dailyMaintenancePackageManager;
        private readonly IDailyMaintenanceManager _dailyMaintenanceManager = dailyMaintenanceManager;

        private readonly IDeviceAppService _deviceAppService = deviceAppService;
        private readonly IDailyMaintenanceSnapshotRepository _dailyMaintenanceSnapshotRepository = dailyMaintenanceSnapshotRepository;
        private readonly IBackgroundJobManager _backgroundJobManager = backgroundJobManager;


        /// <summary>
        /// Lets the base class map the entities, then runs each DTO through the sort helper, so
        /// paged lists use the same device and SOP order as single reads.
        /// </summary>
        protected override async Task<List<DailyMaintenanceDto>> MapToGetListOutputDtosAsync(List<DailyMaintenance> entities)
        {
            var result = await base.MapToGetListOutputDtosAsync(entities).ConfigureAwait(false);
            return result.Select(SortDailyMaintenanceDevice).ToList();
        }

        /// <summary>
        /// GetAsync and UpdateAsync both return through this method, so their results are sorted
        /// too.
        /// </summary>
        protected override async Task<DailyMaintenanceDto> MapToGetListOutputDtoAsync(DailyMaintenance entity)
        {
            var result = await base.MapToGetListOutputDtoAsync(entity).ConfigureAwait(false);
            return SortDailyMaintenanceDevice(result);
        }

        /// <summary>
        /// Sorts the devices by ascending Sort value. Within each device, the SOPs are sorted by
        /// ProductTreeNodeSort and then by CompanyListDataItemSort. For example, SOPs with pairs
        /// (1,5), (0,9) and (1,2) become (0,9), (1,2), (1,5). The DTO is changed in place and
        /// returned, and Devices and every Sops list must be non-null.
        /// </summary>
        private DailyMaintenanceDto SortDailyMaintenanceDevice(DailyMaintenanceDto result)
        {
            result.Devices = result.Devices.OrderBy(x => x.Sort).ToList();
            foreach (var device in result.Devices)
            {
                device.Sops = device.Sops.OrderBy(x => x.ProductTreeNodeSort).ThenBy(x => x.CompanyListDataItemSort).ToList();
            }
            return result;
        }

        /// <summary>
        /// 根据时间策略进行创建
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public override async Task<DailyMaintenanceDto> CreateAsync(CreateDailyMaintenanceDto input)
        {
            // Awaits a completed task only to keep the async signature. The method always throws,
            // sending callers to the draw-up endpoint.
            await Task.CompletedTask.ConfigureAwait(false);
            throw new UserFriendlyException("请使用编制接口创建维保方案！");
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public override async Task<DailyMaintenanceDto> UpdateAsync(Guid id, UpdateDailyMaintenanceDto input)
        {
            await CheckPolicyAsync(UpdatePolicyName).ConfigureAwait(false);
            var dailyMaintenance = await _dailyMaintenanceRepository.GetAsync(id).ConfigureAwait(false);
            // Editing is refused while the audit state is Auditing or AuditPass. It is also
            // refused when the state is Published or any enum value after it, because the check
            // compares with >=, not ==.
            if (dailyMaintenance.AuditState is DailyMaintenanceAuditState.Auditing or DailyMaintenanceAuditState.AuditPass ||
                dailyMaintenance.State >= DailyMaintenanceState.Published)
            {
                throw new UserFriendlyException("任务在审核或已发布，不能编辑！");
            }

            // Only header fields change here. Devices, device models and crons stay as the last
            // draw-up left them.
            dailyMaintenance.Name = input.Name;
            dailyMaintenance.Description = input.Description;
            dailyMaintenance.OrganizationUnitId = input.OrganizationUnitId;
            dailyMaintenance.SetBeginEndTimes(input.BeginTime, input.EndTime);

            // 不能编辑设备和时间策略
            await _dailyMaintenanceRepository.UpdateAsync(dailyMaintenance).ConfigureAwait(false);
            // Returns the sorted DTO of the entity just updated, without reloading it.
            return await MapToGetListOutputDtoAsync(dailyMaintenance).ConfigureAwait(false);
        }

        public override async Task DeleteAsync(Guid id)
        {
            // Delete is soft. The plan is disabled and saved rather than removed, and a later
            // draw-up on the same id calls Enable again.
            await CheckPolicyAsync(DeletePolicyName).ConfigureAwait(false);
            var dailyMaintenance = await _dailyMaintenanceRepository.GetAsync(id).ConfigureAwait(false);
            dailyMaintenance.Disable();
            await _dailyMaintenanceRepository.UpdateAsync(dailyMaintenance).ConfigureAwait(false);
        }

        public override async Task<DailyMaintenanceDto> GetAsync(Guid id)
        {
            await CheckPolicyAsync(GetPolicyName).ConfigureAwait(false);
            var result = await _dailyMaintenanceRepository.GetAsync(id).ConfigureAwait(false);
            return await MapToGetListOutputDtoAsync(result).ConfigureAwait(false);
        }

        public override async Task<PagedResultDto<DailyMaintenanceDto>> GetListAsync(DailyMaintenanceGetListInput input)
        {
            await CheckPolicyAsync(GetListPolicyName).ConfigureAwait(false);
            // The filters go straight to the repository. The count below uses the same filters
            // without paging, so totalCount is the number of all matching rows, not the size of
            // the page.
            var entities = await _dailyMaintenanceRepository.GetListAsync(
                input.Filter,
                input.OrganizationUnitId,
                input.State,
                input.AuditState,
                input.CronTypeIsNone,
                input.Sorting!,
                input.SkipCount,
                input.MaxResultCount).ConfigureAwait(false);

            var totalCount = await _dailyMaintenanceRepository.GetCountAsync(
                input.Filter,
                input.OrganizationUnitId,
                input.State,
                input.AuditState,
                input.CronTypeIsNone).ConfigureAwait(false);

            var dtos = await MapToGetListOutputDtosAsync(entities).ConfigureAwait(false);
            return new PagedResultDto<DailyMaintenanceDto>(totalCount, dtos);
        }


        /// <summary>
        /// 编制维修设备
        /// </summary>
        /// <param name="dailyMaintenance"></param>
        /// <param name="models"></param>
        /// <returns></returns>
        public async Task<DailyMaintenance> DrawUpDevicesAsync(DailyMaintenance dailyMaintenance, List<DailyMaintenanceDeviceModelInput> models)
        {
            // Both lists are rebuilt from the input on every call and handed to the plan in one
            // SetDevices and one SetDeviceModels call.
            List<DailyMaintenanceDevice> dailyMaintenanceDevices = [];
            List<DailyMaintenanceDeviceModel> dailyMaintenanceDeviceModels = [];
            // 读取型号
            foreach (var model in models)
            {
                // One model record per input model, holding its device ids and list-data item ids.
                var item = new DailyMaintenanceDeviceModel(dailyMaintenance.Id, null, model.DeviceModelId, model.DeviceModelName);
                item.SetDeviceIds(model.DeviceIds);
                item.SetCompanyListDataItemIds(model.CompanyListDataItemIds);
                dailyMaintenanceDeviceModels.Add(item);
                // The input's ExtraProperties object is assigned to the new model record directly.
                item.ExtraProperties = model.ExtraProperties;

                // One device row per device id per model. An id listed under two models gives two
                // rows, and each id costs one GetDeviceWithAssetAsync call.
                foreach (var device in model.DeviceIds)
                {
                    var dailyMaintenanceDevice = new DailyMaintenanceDevice(
                        GuidGenerator.Create(),
                        dailyMaintenance.Id,
                        null,
                        DailyMaintenanceDeviceState.None,
                        CurrentTenant.Id);
                    var deviceWithAsset = await _deviceAppService.GetDeviceWithAssetAsync(device).ConfigureAwait(false);
                    // The device id is stored both as a string and as a Guid. Name and code come
                    // from the device, and the storage place and managing organization unit come
                    // from its asset. The sort value is fixed at 0, and the model id and model
                    // name are copied onto the row.
                    dailyMaintenanceDevice.UpdateDeviceInfo(device.ToString(), null, device, deviceWithAsset.Device.Name, deviceWithAsset.Device.Code, deviceWithAsset.Asset.PlaceOfStorage, deviceWithAsset.Asset.ManageOrganizationUnitId.ToString(), deviceWithAsset.Device.AssetId, 0, model.DeviceModelId, model.DeviceModelName);
                    dailyMaintenanceDevices.Add(dailyMaintenanceDevice);
                }
            }
            dailyMaintenance.SetDevices(dailyMaintenanceDevices);
            dailyMaintenance.SetDeviceModels(dailyMaintenanceDeviceModels);
            return dailyMaintenance;
        }

        /// <summary>
        /// 编制时间策略
        /// </summary>
        /// <param name="dailyMaintenance"></param>
        /// <param name="crons"></param>
        /// <returns></returns>
        public async Task<DailyMaintenance> DrawUpCronsAsync(DailyMaintenance dailyMaintenance, List<DailyMaintenanceCronInput> crons)
        {
            // Each cron input must name at least one device. One empty entry throws and aborts the
            // whole draw-up, because DrawUpAsync has not completed its unit of work yet.
            List<DailyMaintenanceCron> dailyMaintenanceCrons = [];
            foreach (var item in crons)
            {
                if (item.DeviceIds.IsNullOrEmpty())
                    throw new UserFriendlyException("时间策略的设备不可为空!");
                // The device ids are stored as a single comma-joined string, so ids a and b become
                // "a,b".
                var dailyMaintenanceCron = new DailyMaintenanceCron(
                    GuidGenerator.Create(),
                    dailyMaintenance.Id,
                    item.Name,
                    item.Description,
                    item.DeviceIds.JoinAsString(","),
                    null,
                    null,
                    0,
                    null,
                    null,
                    null,
                    null,
                    DailyMaintenanceCronState.None,
                    null,
                    CurrentTenant.Id);
                // Cron type, dispatch cron, expression and period are set through SetCron, and the
                // scheduler through SetScheduler, not through the constructor.
                dailyMaintenanceCron.SetCron(item.CronType, item.DispatchCron, item.Cron, item.Period);
                dailyMaintenanceCron.SetScheduler(item.Scheduler, item.SchedulerName);
                dailyMaintenanceCrons.Add(dailyMaintenanceCron);
            }
            dailyMaintenance.SetCrons(dailyMaintenanceCrons);
            // Nothing in this method is asynchronous. The completed-task await only satisfies the
            // async signature.
            await Task.CompletedTask.ConfigureAwait(false);
            return dailyMaintenance;
        }


        /// <summary>
        /// 编制
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task DrawUpAsync(DailyMaintenanceDrawUpInput input)
        {
            // Starts a new transactional unit of work (requiresNew, isTransactional). If anything
            // throws before CompleteAsync, disposal discards every change made here.
            using var currentUnitOfWork = UnitOfWorkManager.Begin(true, true);
            DailyMaintenance dailyMaintenance;
            // A given id means a re-draw of an existing plan; a null id means a new plan is
            // created.
            if (input.DailyMaintenanceId != null)
            {
                // 修改
                dailyMaintenance = await _dailyMaintenanceRepository.GetAsync(input.DailyMaintenanceId.Value).ConfigureAwait(false);
                // 编码是否已存在
                if (!input.Code.IsNullOrWhiteSpace())
                {
                    // A code that is already used is allowed only if it belongs to this same plan.
                    // A blank input code skips the check and leaves the current code unchanged.
                    var any = await _dailyMaintenanceRepository.AnyAsync(x => x.Code == input.Code).ConfigureAwait(false);
                    if (any && dailyMaintenance.Code != input.Code)
                        throw new UserFriendlyException("编码已被使用！");
                }
                if (!input.Code.IsNullOrWhiteSpace())
                {
                    dailyMaintenance.SetCode(input.Code);
                }
                // Every re-draw moves the version forward with GetNextVersion, so PublishAsync's
                // default of "1.0" only applies to plans that have no version yet.
                dailyMaintenance.SetVersion(dailyMaintenance.Version.GetNextVersion());
            }
            else
            {
                // 创建
                dailyMaintenance = new DailyMaintenance(
                    GuidGenerator.Create(),
                    input.Code,
                    input.Name,
                    input.CronType,
                    input.Description,
                    input.OrganizationUnitId,
                    CurrentTenant.Id);
                // 编码是否已存在
                if (!input.Code.IsNullOrWhiteSpace())
                {
                    // For a new plan, any existing plan with the same code is a conflict.
                    var any = await _dailyMaintenanceRepository.AnyAsync(x => x.Code == input.Code).ConfigureAwait(false);
                    if (any)
                        throw new UserFriendlyException("编码已被使用！");
                }
                // A blank code is replaced by a generated one before insert.
                if (input.Code.IsNullOrWhiteSpace())
                {
                    dailyMaintenance.SetCode(await _dailyMaintenanceCodeGenerator.CreateDailyMaintenanceCodeAsync().ConfigureAwait(false));
                }
                // The plan is inserted before its children exist. The UpdateAsync after the crons
                // are built saves the devices, models and crons.
                await _dailyMaintenanceRepository.InsertAsync(dailyMaintenance).ConfigureAwait(false);
            }

            // Enable undoes a soft delete. DrawUp sets the plan's draw-up state before the
            // children are rebuilt.
            dailyMaintenance.Enable();
            dailyMaintenance.DrawUp();
            dailyMaintenance.SetBeginEndTimes(input.BeginTime, input.EndTime);
            // 先编制设备，再编制时间策略
            await DrawUpDevicesAsync(dailyMaintenance, input.Models).ConfigureAwait(false);
            // Crons are built after the devices, as the comment above says. Each cron carries its
            // own device id list taken from the input.
            await DrawUpCronsAsync(dailyMaintenance, input.Crons).ConfigureAwait(false);
            await _dailyMaintenanceRepository.UpdateAsync(dailyMaintenance).ConfigureAwait(false);
            // Commits before the job is queued, so the background job finds the saved plan by id.
            // The job arguments read CurrentTenant.Id!.Value, so a call with no current tenant
            // throws there, after the commit.
            await currentUnitOfWork.CompleteAsync().ConfigureAwait(false);
            // 发布后台任务
            await _backgroundJobManager.EnqueueAsync(new DailyMaintenanceDrawUpArgs
            {
                TenantId = CurrentTenant.Id!.Value,
                DailyMaintenanceId = dailyMaintenance.Id
            }, BackgroundJobPriority.Normal, TimeSpan.FromSeconds(5)).ConfigureAwait(false);
        }

        /// <summary>
        /// 重新编制
        /// </summary>
        /// <returns></returns>
        [UnitOfWork]
        public async Task ManualTriggerDrawUpAsync(Guid dailyMaintenanceId)
        {
            // Loads the plan without details, since only its state changes. This runs in the
            // method-level unit of work, and the job is queued with a 3 second delay instead of 5.
            var dailyMaintenance = await _dailyMaintenanceRepository.GetAsync(dailyMaintenanceId, false).ConfigureAwait(false);
            dailyMaintenance.DrawUp();
            await _dailyMaintenanceRepository.UpdateAsync(dailyMaintenance).ConfigureAwait(false);

            // 发布后台任务
            await _backgroundJobManager.EnqueueAsync(new DailyMaintenanceDrawUpArgs
            {
                TenantId = CurrentTenant.Id!.Value,
                DailyMaintenanceId = dailyMaintenanceId
            }, BackgroundJobPriority.Normal, TimeSpan.FromSeconds(3)).ConfigureAwait(false);
        }

        /// <summary>
        /// 发布
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task PublishAsync(Guid id)
        {
            var dailyMaintenance = await _dailyMaintenanceRepository.GetAsync(id).ConfigureAwait(false);
            // A plan that reaches publish with a blank version gets "1.0"; otherwise the version
            // is kept as it is.
            if (dailyMaintenance.Version.IsNullOrWhiteSpace())
            {
                dailyMaintenance.SetVersion("1.0");
            }
            // Any check on whether publishing is allowed is left to the Publish domain method.
            dailyMaintenance.Publish();
            await _dailyMaintenanceRepository.UpdateAsync(dailyMaintenance).ConfigureAwait(false);
        }

        /// <summary>
        /// 取消发布
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task CancelPublishAsync(Guid id)
        {
            var dailyMaintenance = await _dailyMaintenanceRepository.GetAsync(id).ConfigureAwait(false);
            // Reverting publish is left entirely to the domain method. No audit or version change
            // happens here.
            dailyMaintenance.CancelPublish();
            await _dailyMaintenanceRepository.UpdateAsync(dailyMaintenance).ConfigureAwait(false);

        }

        /// <summary>
        /// 手动触发
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task ManualTriggerAsync(ManualTriggerInput input)
        {
            var dailyMaintenance = await _dailyMaintenanceRepository.GetAsync(input.DailyMaintenanceId).ConfigureAwait(false);
            // Only plans whose CronType is None can be triggered by hand. Scheduled plans are
            // rejected here and must go through the job service.
            if (dailyMaintenance.CronType != DailyMaintenanceCronType.None)
                throw new UserFriendlyException("请使用job服务进行调度！");
            // The package manager builds a package from the plan and the requested planned times,
            // and this service inserts it.
            var dailyMaintenancePackage = await _dailyMaintenancePackageManager.CreateByDailyMaintenanceAsync(dailyMaintenance, input.PlanBeginTime, input.PlanEndTime).ConfigureAwait(false);
            await _dailyMaintenancePackageRepository.InsertAsync(dailyMaintenancePackage).ConfigureAwait(false);
        }



        /// <summary>
        /// 绑定文章
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task BindArticleAsync(BindDailyMaintenanceArticlesInput input)
        {
            // A null or empty article list is rejected before the plan is loaded.
            if (input.Articles.IsNullOrEmpty())
                throw new UserFriendlyException("文章列表不能为空");
            var dailyMaintenance = await _dailyMaintenanceRepository.GetAsync(input.DailyMaintenanceId).ConfigureAwait(false);
            foreach (var article in input.Articles)
            {
                // Articles are added one by one. Handling of an article that is already bound is
                // up to AddArticle.
                dailyMaintenance.AddArticle(article.ArticleId, article.ArticleTitle);
            }
            await _dailyMaintenanceRepository.UpdateAsync(dailyMaintenance).ConfigureAwait(false);
        }

        /// <summary>
        /// 解绑
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task UnBindArticlesAsync(UnBindDailyMaintenanceArticlesInput input)
        {
            var dailyMaintenance = await _dailyMaintenanceRepository.GetAsync(input.DailyMaintenanceId).ConfigureAwait(false);
            // There is no empty check here. An empty id list simply saves the plan unchanged.
            foreach (var article in input.ArticleIds)
            {
                dailyMaintenance.RemoveArticle(article);
            }
            await _dailyMaintenanceRepository.UpdateAsync(dailyMaintenance).ConfigureAwait(false);
        }


        /// <summary>
        /// 创建维修项目快照同步到volo表
        /// </summary>
        /// <returns></returns>
        [Authorize]
        public async Task CreateSnapshotAsync(CreateSnapshotDto input)
        {
            // Both queryables are taken once and reused for every item in the loop below.
            var query = await _dailyMaintenanceRepository.GetQueryableAsync().ConfigureAwait(false);
            var snapshotQuery = await _dailyMaintenanceSnapshotRepository.GetQueryableAsync().ConfigureAwait(false);

            //在VOLO_DailyMaintenance_DailyMaintenanceSnapshot中没有对应的Id+Version的记录
            var list = await AsyncExecuter.ToListAsync(query
                                         .WhereIf(input.Id.HasValue, x => x.Id == input.Id)
                                         .Where(x => !string.IsNullOrWhiteSpace(x.Version))
                                         .Select(x => new { Id = x.Id, Version = x.Version })).ConfigureAwait(false);
            // Each pair comes from a plan with a non-blank version, or only from the given plan
            // when an id is passed. Each pair runs in its own new unit of work, so a failure on
            // one plan is logged and the loop moves on to the next.
            foreach (var item in list)
            {
                // requiresNew is set, but the unit of work is not transactional.
                using var currentUnitOfWork = UnitOfWorkManager.Begin(true);

                try
                {
                    // A snapshot that already exists for this id and version skips the plan, so
                    // running this again only creates the ones still missing.
                    var snapshot = await AsyncExecuter.FirstOrDefaultAsync(snapshotQuery
                                                                     .Where(x => x.DailyMaintenanceId == item.Id && x.Version == item.Version)).ConfigureAwait(false);
                    if (snapshot == null)
                    {
                        Logger.LogInformation($"ID:{item.Id}");
                        Logger.LogInformation($"Version:{item.Version}" );
                        var dailyMaintenance = await _dailyMaintenanceRepository.GetAsync(item.Id).ConfigureAwait(false);
                        await _dailyMaintenanceManager.CreateSnapshotAsync(dailyMaintenance).ConfigureAwait(false);
                        // Flushes the new snapshot inside the try, so a save error is caught and
                        // logged like the other errors.
                        await currentUnitOfWork.SaveChangesAsync().ConfigureAwait(false);
                    }

                }
                catch (Exception ex)
                {
                    // The exception is only logged. Nothing is rethrown, so the caller never sees
                    // a failure for a single plan.
                    Logger.LogException(ex);

                }
                // CompleteAsync runs for every pair, whether its snapshot was created, skipped or
                // failed.
                await currentUnitOfWork.CompleteAsync().ConfigureAwait(false);
            }                      
        }

    }
}
