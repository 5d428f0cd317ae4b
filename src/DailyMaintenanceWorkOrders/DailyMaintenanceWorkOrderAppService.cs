/*
 * Serves daily maintenance work orders: paged and counted queries, detail views, submission of
 * check results, and the lifecycle actions assign, grab, cooperate, quit, stop, continue, execute,
 * close and equipment borrowing. Every read funnels through MapToGetListOutputDtoWithDetailsAsync,
 * which enriches the base DTO with stop and borrow data, workflow tasks, past auditors and, when
 * asked, per-device results with their SOP. GetListAsync and GetListCountInternalAsync build the
 * same filters from CheckGetListInput and organization lookups, and GetListCountAsync caches that
 * count per input and user. Lifecycle actions load the order, check its state, call the entity's
 * own transition method and then save it through the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.AbpFlowable.HistoricProcessInstances;
using Jalrinix.AbpFlowable.HistoricProcessInstances.Dtos;
using Jalrinix.AbpFlowable.ProcessInstances;
using Jalrinix.AbpFlowable.ProcessInstances.Dtos;
using Jalrinix.AssetManagement.BorrowAndReturns;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrderResults;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders.Dtos;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders.Extensions;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances;
using Jalrinix.DailyMaintenanceManagement.Settings;
using Jalrinix.EquipmentManagement.Devices;
using DataPipeline.Application.Contracts.OrgaizationUnits;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Auditing;
using Volo.Abp.DistributedLocking;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.EventBus.Local;
using Volo.Abp.Json;
using Volo.Abp.Users;
using Volo.Abp.Data;
using Volo.Abp.Uow;
using Volo.Abp.Caching;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;

/// <summary>
/// 日常维保工单
/// </summary>
[Authorize]
public class DailyMaintenanceWorkOrderAppService : 
    CrudAppService<DailyMaintenanceWorkOrder, DailyMaintenanceWorkOrderDto, Guid, DailyMaintenanceWorkOrderGetListInput,
        CreateUpdateDailyMaintenanceWorkOrderDto, CreateUpdateDailyMaintenanceWorkOrderDto>,
    IDailyMaintenanceWorkOrderAppService
{
    /// <summary>
    /// Reading one order and listing orders both require the same base permission; create, update
    /// and delete each need their own child permission.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceWorkOrder";
    protected override string GetListPolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceWorkOrder";
    protected override string CreatePolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceWorkOrder.Create";
    protected override string UpdatePolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceWorkOrder.Update";
    protected override string DeletePolicyName { get; set; } = "DailyMaintenanceManagement.DailyMaintenanceWorkOrder.Delete";

    /// <summary>
    /// Used only to load the maintenance plan at the exact version an order was created from, which
    /// supplies the plan code and SOPs in detailed views.
    /// </summary>
    private readonly IDailyMaintenanceManager _dailyMaintenanceManager;

    private readonly IDailyMaintenanceWorkOrderRepository _dailyMaintenanceWorkOrderRepository;

    private readonly IDailyMaintenanceWorkOrderManager _dailyMaintenanceWorkOrderManager;

    /// <summary>
    /// Used only to count device rows per order for the DeviceCount extra property in list output.
    /// </summary>
    private readonly IDailyMaintenanceWorkOrderDeviceRepository _dailyMaintenanceWorkOrderDeviceRepository;

    private readonly IDailyMaintenanceWorkOrderResultRepository _dailyMaintenanceWorkOrderResultRepository;

    private readonly IDailyMaintenanceWorkOrderOperateRecordRepository _dailyMaintenanceWorkOrderOperateRecordRepository;

    private readonly IDailyMaintenanceSettingManager _dailyMaintenanceSettingManager;

    /// <summary>
    /// Starts the asset borrow workflow in ApplyForBorrowAsync.
    /// </summary>
    private readonly IBorrowAbpFlowableHelper _borrowAbpFlowableHelper;

    private readonly IDeviceAppService _deviceAppService;

    /// <summary>
    /// Supplies the workflow task list for each order and the business ids the current user is
    /// auditing for the "my approvals" quick filter.
    /// </summary>
    private readonly IProcessInstanceAppService _processInstanceAppService;

    /// <summary>
    /// Reads the historic workflow instance of the latest Assign record so its task assignees can
    /// be shown as past auditors.
    /// </summary>
    private readonly IHistoricProcessInstanceAppService _historicProcessInstanceAppService;

    /// <summary>
    /// Expands an organization unit into all of its children when a query asks to include child
    /// organizations.
    /// </summary>
    private readonly IHdOrganizationUnitLookupAppService _hdOrganizationUnitLookupAppService;
    private readonly ILocalEventBus _localEventBus;

    private readonly IJsonSerializer _serializer;

    private readonly IDistributedEventBus _distributedEventBus;

    /// <summary>
    /// Set through property injection instead of the constructor; only SubmitWorkOrderResultsAsync
    /// uses it, to serialize submissions per work order.
    /// </summary>
    public IAbpDistributedLock AbpDistributedLock { get; set; }
    /// <summary>
    /// Holds list counts for 60 seconds, keyed by serialized query input plus user id.
    /// </summary>
    protected IDistributedCache<OrderCountCacheItem> OrderCountCache { get; }

    public DailyMaintenanceWorkOrderAppService(
        IJsonSerializer jsonSerializer,
        IDailyMaintenanceManager dailyMaintenanceManager,
        IDailyMaintenanceWorkOrderRepository dailyMaintenanceWorkOrderRepository,
        IDailyMaintenanceWorkOrderManager dailyMaintenanceWorkOrderManager,
        IDailyMaintenanceWorkOrderDeviceRepository dailyMaintenanceWorkOrderDeviceRepository,
        IDailyMaintenanceWorkOrderResultRepository dailyMaintenanceWorkOrderResultRepository,
        IDailyMaintenanceWorkOrderOperateRecordRepository dailyMaintenanceWorkOrderOperateRecordRepository,
        IDailyMaintenanceSettingManager dailyMaintenanceSettingManager,
        IBorrowAbpFlowableHelper borrowAbpFlowableHelper,
        IDeviceAppService deviceAppService,
        IProcessInstanceAppService processInstanceAppService,
        IHistoricProcessInstanceAppService historicProcessInstanceAppService,
        IHdOrganizationUnitLookupAppService hdOrganizationUnitLookupAppService,
        ILocalEventBus localEventBus,
        IDistributedCache<OrderCountCacheItem> orderCountCache,
        IDistributedEventBus distributedEventBus
    ) : base(dailyMaintenanceWorkOrderRepository)
    {
        _serializer = jsonSerializer;
        OrderCountCache = orderCountCache;
        _dailyMaintenanceManager = dailyMaintenanceManager;
        _dailyMaintenanceWorkOrderRepository = dailyMaintenanceWorkOrderRepository;
        _dailyMaintenanceWorkOrderManager = dailyMaintenanceWorkOrderManager;
        _dailyMaintenanceWorkOrderDeviceRepository = dailyMaintenanceWorkOrderDeviceRepository;
        _dailyMaintenanceWorkOrderResultRepository = dailyMaintenanceWorkOrderResultRepository;
        _dailyMaintenanceWorkOrderOperateRecordRepository = dailyMaintenanceWorkOrderOperateRecordRepository;
        _dailyMaintenanceSettingManager = dailyMaintenanceSettingManager;
        _borrowAbpFlowableHelper = borrowAbpFlowableHelper;
        _deviceAppService = deviceAppService;
        _processInstanceAppService = processInstanceAppService;
        _historicProcessInstanceAppService = historicProcessInstanceAppService;
        _hdOrganizationUnitLookupAppService = hdOrganizationUnitLookupAppService;
        _localEventBus = localEventBus;

        // These two settings make base mapping and localization use this module's resources, so
        // base.MapToGetListOutputDtoAsync uses this module's mapping profiles.
        LocalizationResource = typeof(Localization.DailyMaintenanceManagementResource);
        ObjectMapperContext = typeof(DailyMaintenanceManagementApplicationModule);
        _distributedEventBus = distributedEventBus;
    }

    /// <summary>
    /// 映射实体到DTO
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <param name="includeDetails">是否包含详情，为null则不考虑</param>
    /// <returns>The Task.</returns>
    private async Task<DailyMaintenanceWorkOrderDto> MapToGetListOutputDtoWithDetailsAsync(DailyMaintenanceWorkOrder entity, bool? includeDetails = true)
    {
        // Produces the plain mapped DTO; everything below adds derived values and extra properties
        // on top of it.
        var workOrderDto = await base.MapToGetListOutputDtoAsync(entity).ConfigureAwait(false);
        
        // Devices are returned in their configured Sort order, and the per-device results filled
        // in below follow that same order.
        workOrderDto.Devices = workOrderDto.Devices.OrderBy(x => x.Sort).ToList();
        // 判断工单是否是延迟的
        workOrderDto.IsTimeOut = entity.Deferred();
        
        // When an order has been stopped more than once, only the most recent Stop record in the
        // list is used, and a null check skips orders that were never stopped.
        var stopRecord = entity.OperateRecords.LastOrDefault(x => x.OperateType == DailyMaintenanceWorkOrderOperateType.Stop);
        if (stopRecord != null)
        {
            // Stop details go into extra properties as strings rather than typed DTO fields, so
            // clients read them by these exact key names.
            workOrderDto.SetProperty("StopProcessInstanceId",stopRecord.ProcessInstanceId.ToString());
            workOrderDto.SetProperty("StopOperator", stopRecord.Operater.ToString());
            workOrderDto.SetProperty("StopTime", stopRecord.OperateTime.ToString());
            workOrderDto.SetProperty("StopReason", stopRecord.OperateReason);
        }

        // Borrow flags are exposed only once a borrow workflow exists; orders with no borrow
        // instance carry none of these three keys.
        var borrowProcessInstanceId = entity.GetBorrowProcessInstanceId();
        if (borrowProcessInstanceId.HasValue)
        {
            workOrderDto.SetProperty("BorrowProcessInstanceId",borrowProcessInstanceId.ToString());
            workOrderDto.SetProperty("IsBorrow", entity.IsBorrow());
            workOrderDto.SetProperty("IsReturn", entity.IsReturn());
        }
        
        // Makes one workflow call per mapped order; list mapping repeats this call for every order
        // on the page.
        workOrderDto.ProcessTaskDtos = (await _processInstanceAppService.GetProcessTaskList(workOrderDto.Id.ToString()).ConfigureAwait(false)).Data;
        
        // Only the latest Assign record counts, so after reassignment the auditors come from the
        // newest assignment workflow.
        var assignRecord = await _dailyMaintenanceWorkOrderOperateRecordRepository.GetLatestRecordAsync(
            entity.Id, 
            [DailyMaintenanceWorkOrderOperateType.Assign]).ConfigureAwait(false);

        if (assignRecord != null)
        {
            // Size = 1 with Start = 0 asks for at most one historic instance, the one matching the
            // recorded process instance id.
            var processInstance = (await _historicProcessInstanceAppService.GetListAsync(new GetHistoricProcessInstanceRequestDto()
            {
                ProcessInstanceId = assignRecord.ProcessInstanceId.ToString(),
                IncludeTaskLocalVariables = false,
                OnlyRuntimeTasks = false,
                Start = 0,
                Size = 1
            }).ConfigureAwait(false));
            
            // Collects every non-blank assignee over all tasks of that instance; unassigned tasks
            // are dropped, and repeated assignees are not removed.
            workOrderDto.HistoryAuditors = processInstance.Data.SelectMany(x => x.Tasks).Select(x => x.Assignee).Where(x=>!x.IsNullOrWhiteSpace()).ToList();
        }
        
        // Only an explicit false stops here; both true and null go on to load results and SOPs, so
        // null behaves like true.
        if (includeDetails == false)
        {
            return workOrderDto;
        }
        
        // Results are loaded from their own repository with their details, rather than taken from
        // the entity, and are matched to devices by DeviceId further down.
        var results = await _dailyMaintenanceWorkOrderResultRepository.GetListAsync(x => x.DailyMaintenanceWorkOrderId == workOrderDto.Id, includeDetails: true).ConfigureAwait(false);
        
        var resultDtos = base.ObjectMapper.Map<List<DailyMaintenanceWorkOrderResult>, List<DailyMaintenanceWorkOrderResults.Dtos.DailyMaintenanceWorkOrderResultDto>>(results);
        
        // The plan is loaded at the version stored on the order, so later edits to the plan do not
        // change the SOPs shown for an older order; if that version is not found, the code and SOP
        // fields stay unset.
        var dailyMaintenance = await _dailyMaintenanceManager.GetByVersionAsync(entity.DailyMaintenanceId, entity.DailyMaintenanceVersion).ConfigureAwait(false);
        
        if (dailyMaintenance != null)
        {
            workOrderDto.DailyMaintenanceCode = dailyMaintenance.Code;
        
            // Flattens SOPs across all plan devices so each result can be matched by SOP id alone;
            // a result whose SOP id matches nothing maps null.
            var sops = dailyMaintenance.Devices.SelectMany(x => x.Sops).ToList();
        
            foreach (var resultDto in resultDtos)
            {
                resultDto.DailyMaintenanceDeviceSop = base.ObjectMapper.Map<DailyMaintenanceDeviceSop, DailyMaintenances.Dtos.DailyMaintenanceDeviceSopDto>(sops.FirstOrDefault(x => x.Id == resultDto.DailyMaintenanceDeviceSopId));
            }
        }

        foreach (var workOrderDeviceDto in workOrderDto.Devices)
        {
            // Orders each device's results by product tree sort, then by list item sort; results
            // with no matched SOP get a null key and sort before the others.
            workOrderDeviceDto.Results = resultDtos.Where(x => x.DeviceId == workOrderDeviceDto.DeviceId).OrderBy(x => x.DailyMaintenanceDeviceSop?.ProductTreeNodeSort).ThenBy(x => x.DailyMaintenanceDeviceSop?.CompanyListDataItemSort).ToList();
        }

        return workOrderDto;
    }
    
    /// <summary>
    /// 映射实体到DTO列表
    /// </summary>
    /// <param name="entities">The entity.</param>
    /// <param name="includeDetails">是否包含详情，true包含</param>
    /// <returns>The Task.</returns>
    private async Task<List<DailyMaintenanceWorkOrderDto>> MapToGetListOutputDtosWithDetailsAsync(List<DailyMaintenanceWorkOrder> entities, bool? includeDetails = true)
    {
        // Maps orders one after another, not in parallel, so the time taken grows with page size
        // times the calls made per order.
        var results = new List<DailyMaintenanceWorkOrderDto>();
        
        foreach (var entity in entities)
        {
            var result = await this.MapToGetListOutputDtoWithDetailsAsync(entity,includeDetails).ConfigureAwait(false);
            
            // DeviceCount comes from a separate count query on the device repository, one query
            // per order, rather than from the mapped Devices list.
            result.SetProperty("DeviceCount", await _dailyMaintenanceWorkOrderDeviceRepository.CountAsync(x=>x.DailyMaintenanceWorkOrderId==result.Id).ConfigureAwait(false));
            
            results.Add(result);
        }

        return results;
    }

    /// <summary>
    /// 获取日常维保工单
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>The Task.</returns>
    public override async Task<DailyMaintenanceWorkOrderDto> GetAsync(Guid id)
    {
        var entity = await _dailyMaintenanceWorkOrderRepository.GetAsync(id).ConfigureAwait(false);
        
        // Single reads always take the detailed path, because includeDetails keeps its default of
        // true.
        return await this.MapToGetListOutputDtoWithDetailsAsync(entity).ConfigureAwait(false);
    }

    /// <summary>
    /// Turns the quick-state shortcut or the comma-separated States text into repository filters: a
    /// deferred flag, a list of states and an optional id list. QuickState wins when both are
    /// given, and an empty state list with a null flag and null ids means no filtering on those
    /// fields.
    /// </summary>
    private async Task<(bool? isDeferred, List<DailyMaintenanceWorkOrderState> states, List<Guid> ids)> CheckGetListInput(DailyMaintenanceWorkOrderGetListInput input)
    {
        bool? isDeferred = null;
        var states = new List<DailyMaintenanceWorkOrderState>();
        List<Guid> ids = null;

        if (input.QuickState.HasValue)
        {
            switch (input.QuickState.Value)
            {
                // 未完成
                case 0:
                    isDeferred = false;
                    states.Add(DailyMaintenanceWorkOrderState.Created);
                    states.Add(DailyMaintenanceWorkOrderState.Unassigned);
                    states.Add(DailyMaintenanceWorkOrderState.Pending);
                    states.Add(DailyMaintenanceWorkOrderState.PauseInProgress);
                    states.Add(DailyMaintenanceWorkOrderState.WorkInProgress);
                    break;
                // 超期未完成
                case 1:
                    isDeferred = true;
                    states.Add(DailyMaintenanceWorkOrderState.Created);
                    states.Add(DailyMaintenanceWorkOrderState.Unassigned);
                    states.Add(DailyMaintenanceWorkOrderState.Pending);
                    break;
                // 超期
                case 2:
                    isDeferred = true;
                    states.Add(DailyMaintenanceWorkOrderState.Created);
                    states.Add(DailyMaintenanceWorkOrderState.Unassigned);
                    states.Add(DailyMaintenanceWorkOrderState.Pending);
                    states.Add(DailyMaintenanceWorkOrderState.WorkInProgress);
                    break;
                // 超期完成
                case 3:
                    isDeferred = true;
                    states.Add(DailyMaintenanceWorkOrderState.Completed);
                    states.Add(DailyMaintenanceWorkOrderState.Closed);
                    break;
                // 超期关闭
                case 4:
                    isDeferred = true;
                    states.Add(DailyMaintenanceWorkOrderState.Closed);
                    break;
                // 我审批的
                case 5:
                    var auditor = CurrentUser.GetId();
                    var resultIds = await _processInstanceAppService.GetAuditingBusinessIdListAsync(new GetAuditingProcessInstanceListDto() { BusinessType = "DailyMaintenanceManagement.DailyMaintenanceWorkOrder.Result", UserId = auditor }).ConfigureAwait(false);
                    var stopIds = await _processInstanceAppService.GetAuditingBusinessIdListAsync(new GetAuditingProcessInstanceListDto() { BusinessType = "DailyMaintenanceManagement.DailyMaintenanceWorkOrder.Stop", UserId = auditor }).ConfigureAwait(false);
                    // Merges both id lists and removes duplicates; for example, result ids {A, B}
                    // and stop ids {B, C} give {A, B, C}.
                    ids = resultIds;
                    ids.AddRange(stopIds);
                    ids = ids.Distinct().ToList();
                    break;
            }
        }
        else if (!input.States.IsNullOrWhiteSpace())
        {
            // Parses numeric states, skipping blanks; for example "1, 3,," yields states 1 and 3.
            // Text that is not a number makes int.Parse throw.
            states = input.States.Split(',').Select(x=>x.Trim()).Where(x=>!x.IsNullOrWhiteSpace()).Select(x=>(DailyMaintenanceWorkOrderState)int.Parse(x)).ToList();
        }

        return (isDeferred, states, ids);
    }
    
    public override async Task<PagedResultDto<DailyMaintenanceWorkOrderDto>> GetListAsync(DailyMaintenanceWorkOrderGetListInput input)
    {
        
        // The filter building here must match GetListCountInternalAsync exactly, or the cached
        // count stops agreeing with the paged list.
        var (isDeferred, states, ids) = await this.CheckGetListInput(input).ConfigureAwait(false);
        
        if (input.OrganizationUnitId.HasValue)
        {
            // Adds the single organization id to the caller's list, so the input object itself is
            // changed; Distinct below removes the duplicate if it was already there.
            input.OrganizationUnitIds.Add(input.OrganizationUnitId.Value);
        }
        
        var orgIds = input.OrganizationUnitIds.Distinct().ToList();

        if (input.IncludeChildOrgs == true)
        {
            // Each selected unit is expanded with all of its children, one lookup per unit; for
            // example, units X and Y with children X1 and Y1 give X, Y, X1 and Y1.
            foreach (var organizationUnitId in input.OrganizationUnitIds.Distinct())
            {
                var children = await _hdOrganizationUnitLookupAppService.GetListAllAsync(organizationUnitId).ConfigureAwait(false);
                
                orgIds.AddRange(children.Items.Select(x=>x.Id).ToList());
            }
        }
        
        // Removes duplicates again, since child lists of overlapping units can repeat ids.
        orgIds = orgIds.Distinct().ToList();

        var entities = await _dailyMaintenanceWorkOrderRepository.GetListAsync(
            input.Filter,
            input.DailyMaintenanceId,
            input.DailyMaintenancePackageId,
            orgIds,
            input.DeviceId,input.DevicePosition,
            isDeferred,
            states,
            input.AuditState,
            ids,
            input.Executor,
            input.CreateBeginTime,
            input.CreateEndTime,
            input.PlanBeginTime,
            input.PlanEndTime,
            input.RealBeginTime,
            input.RealEndTime,
            input.IncludeDetails,
            input.Sorting,
            input.SkipCount,
            input.MaxResultCount
        ).ConfigureAwait(false);
        // Counts with the same filters but no sorting or paging, so TotalCount covers all matches
        // and not just this page.
        var totalCount = await _dailyMaintenanceWorkOrderRepository.GetCountAsync(
            input.Filter,
            input.DailyMaintenanceId,
            input.DailyMaintenancePackageId,
            orgIds,
            input.DeviceId,input.DevicePosition,
            isDeferred,
            states,
            input.AuditState,
            ids,
            input.Executor,
            input.CreateBeginTime,
            input.CreateEndTime,
            input.PlanBeginTime,
            input.PlanEndTime,
            input.RealBeginTime,
            input.RealEndTime,
            input.IncludeDetails
        ).ConfigureAwait(false);

        // IncludeDetails is passed through, so null still maps full results here.
        var results = await this.MapToGetListOutputDtosWithDetailsAsync(entities, input.IncludeDetails).ConfigureAwait(false);

        return new PagedResultDto<DailyMaintenanceWorkOrderDto>(totalCount, results);
    }
    
    /// <summary>
    /// Returns the same total as GetListAsync without loading a page, cached briefly so repeated
    /// badge or tab counts do not each hit the database.
    /// </summary>
    public async Task<int> GetListCountAsync(DailyMaintenanceWorkOrderGetListInput input)
    {
        // 构建缓存键
        // 转Json是为了进行参数标准化，例如：1和1.0反序列化后都是1，这样就可以避免缓存不命中
        var cacheKey = _serializer.Serialize(input, camelCase: true) + CurrentUser.Id;

        // 尝试从缓存获取计数，如果不存在则查询数据库并缓存 60 秒
        var cacheResult = await OrderCountCache.GetOrAddAsync(cacheKey, async () =>
        {
            var totalCount = await GetListCountInternalAsync(input).ConfigureAwait(false);

            return new OrderCountCacheItem { Value = totalCount };
        }, () => new DistributedCacheEntryOptions
        {
            AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(60) // 60 秒后过期
        }).ConfigureAwait(false);

        return cacheResult.Value;
    }

    /// <summary>
    /// Repeats the filter building of GetListAsync, organization expansion included, and returns
    /// only the repository count.
    /// </summary>
    private async Task<int> GetListCountInternalAsync(DailyMaintenanceWorkOrderGetListInput input)
    {
        var (isDeferred, states, ids) = await this.CheckGetListInput(input).ConfigureAwait(false);
        
        if (input.OrganizationUnitId.HasValue)
        {
            input.OrganizationUnitIds.Add(input.OrganizationUnitId.Value);
        }
        
        var orgIds = input.OrganizationUnitIds.Distinct().ToList();

        if (input.IncludeChildOrgs == true)
        {
            foreach (var organizationUnitId in input.OrganizationUnitIds.Distinct())
            {
                var children = await _hdOrganizationUnitLookupAppService.GetListAllAsync(organizationUnitId).ConfigureAwait(false);
                
                orgIds.AddRange(children.Items.Select(x=>x.Id).ToList());
            }
        }
        
        orgIds = orgIds.Distinct().ToList();
        
        var totalCount = await _dailyMaintenanceWorkOrderRepository.GetCountAsync(
            input.Filter,
            input.DailyMaintenanceId,
            input.DailyMaintenancePackageId,
            orgIds,
            input.DeviceId,input.DevicePosition,
            isDeferred,
            states,
            input.AuditState,
            ids,
            input.Executor,
            input.CreateBeginTime,
            input.CreateEndTime,
            input.PlanBeginTime,
            input.PlanEndTime,
            input.RealBeginTime,
            input.RealEndTime,
            input.IncludeDetails
        ).ConfigureAwait(false);

        return totalCount;
    }

    public async Task<DailyMaintenanceWorkOrderDto> GetByDeviceIdAsync(Guid packageId, Guid deviceId)
    {
        // Looks up the order that holds the given device within the given maintenance package and
        // maps it with full details.
        var entity = await _dailyMaintenanceWorkOrderRepository.GetByDeviceIdAsync(
             packageId, 
             deviceId
        ).ConfigureAwait(false);

        return await this.MapToGetListOutputDtoWithDetailsAsync(entity, includeDetails: true).ConfigureAwait(false);
    }

    

    /// <summary>
    /// 提交工单结果
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    /// <exception cref="UserFriendlyException"></exception>
    [DisableAuditing]
    public async Task<DailyMaintenanceWorkOrderDto> SubmitWorkOrderResultsAsync(SubmitWorkOrderDto input)
    {
        // Saves the submitted values, attachments and pass flags for each device, marks fully
        // passing devices as complete, tries to complete the whole order, and commits before
        // returning the detailed DTO.
        Logger.LogDebug("工单提交：开始");
        
        var sw = new System.Diagnostics.Stopwatch();
        sw.Start();
        
        // Only one submission per work order can hold this lock; the key joins a fixed prefix with
        // the order id, and the handle is released when the method exits.
        await using var handle = await AbpDistributedLock.TryAcquireAsync("WorkOrderResultSubmitLock" + input.DailyMaintenanceWorkOrderId);
        
        // A null handle means another submission for this order holds the lock, so control skips
        // to the exception at the end.
        if (handle != null)
        {
            // An explicit unit of work lets the changes be saved and committed before the method
            // returns, instead of at the end of the request.
            using var unitOfWork = UnitOfWorkManager.Begin();
            
            var workOrder = await _dailyMaintenanceWorkOrderRepository.GetAsync(input.DailyMaintenanceWorkOrderId).ConfigureAwait(false);
            
            Logger.LogInformation("工单提交：获取工单耗时({Time}s)", sw.ElapsedMilliseconds / 1000.0);
        
            foreach (var device in input.Devices)
            {
                // When a device appears more than once in the order, the entry with the lowest
                // Sort, then the lowest Id, is the one that can be completed.
                var workOrderDevice = workOrder.Devices.Where(x => x.DeviceId == device.DeviceId)
                                                       .OrderBy(x => x.Sort).ThenBy(x => x.Id)
                                                       .FirstOrDefault();
                    
                if (workOrderDevice == null)
                {
                    throw new UserFriendlyException($"设备{device.DeviceName}({device.DeviceId})不在工单中");
                }
                
                // Loads all stored results for this device so each submitted item can be matched
                // by list item id, and so the all-passing check below sees every item, including
                // items not in this submission.
                var workOrderResults = (await _dailyMaintenanceWorkOrderResultRepository.GetListAsync(x => x.DailyMaintenanceWorkOrderId == workOrder.Id && x.DeviceId == device.DeviceId).ConfigureAwait(false))
                    .OrderBy(x => x.CompanyListDataItemSort).ThenBy(x => x.Id).ToList();
                
                Logger.LogInformation("工单提交：获取工单设备和工单结果耗时({Time}s)", sw.ElapsedMilliseconds / 1000.0);
                
                foreach (var result in device.Results)
                {
                    // Submitted results are matched by CompanyListDataItemId; an item with no
                    // stored result fails the whole submission.
                    var workOrderResult = workOrderResults.FirstOrDefault(x => x.CompanyListDataItemId == result.CompanyListDataItemId);
                    
                    if (workOrderResult == default)
                    {
                        throw new UserFriendlyException($"设备({device.DeviceName})不存在结果项({result.IssuName})");
                    }
                    
                    // A non-empty attachment list replaces the stored one: for example, stored
                    // tokens {t1, t2} and submitted {t2, t3} remove t1, update t2's name, size and
                    // flag, and add t3.
                    if (result.Attachments != null && result.Attachments.Count > 0)
                    {
                        var attachments= workOrderResult.Attachments.Where(m => !result.Attachments.Select(x => x.FileToken).Contains(m.FileToken)).ToList();
                        foreach (var item in attachments)
                        {
                            workOrderResult.Attachments.Remove(item);
                        }
                        // Removal runs first, so the lookup below only finds attachments that are
                        // kept.
                        for (var i = 0; i < result.Attachments.Count; i++)
                        {
                            var attachmentDto = result.Attachments[i];
                            
                            var attachment = workOrderResult.Attachments.FirstOrDefault(x => x.FileToken == attachmentDto.FileToken);
                            
                            if (attachment == null)
                            {
                                attachment = new DailyMaintenanceWorkOrderResultAttachment(GuidGenerator.Create(), workOrderResult.Id, attachmentDto.FileToken, attachmentDto.FileName, attachmentDto.Size);
                                if (attachmentDto.IsImage != null)
                                {
                                    // New attachments get the IsImage flag only when the client
                                    // sent one, while existing ones below are always overwritten,
                                    // null included.
                                    attachment.SetExtraProperty("IsImage", attachmentDto.IsImage);
                                }
                                workOrderResult.AddAttachment(attachment);
                            }
                            else
                            {
                                attachment.FileName = attachmentDto.FileName;
                                attachment.FileSize = attachmentDto.Size;
                                
                                attachment.SetExtraProperty("IsImage", attachmentDto.IsImage);
                            }
                        }
                    }
                    else
                    {
                        // A null or empty attachment list clears every stored attachment for this
                        // result.
                        workOrderResult.Attachments.Clear();
                    }
                    
                    workOrderResult.Submit(result.SetValue, result.SetText, result.IsOk);

                    await _dailyMaintenanceWorkOrderResultRepository.UpdateAsync(workOrderResult).ConfigureAwait(false);
                }
                
                Logger.LogInformation("工单提交：更新工单结果耗时({Time}s)", sw.ElapsedMilliseconds / 1000.0);

                // This reads the State of the same objects that Submit just changed, so a device
                // completes only when every one of its stored results is Ok after this submission.
                if (workOrderResults.All(x=>x.State == DailyMaintenanceWorkOrderResultState.Ok))
                {
                    workOrderDevice.Complete();
                }
            }
        
            // 尝试完成工单
            workOrder.TryComplete();
            
            Logger.LogInformation("工单提交：完成工单耗时({Time}s)", sw.ElapsedMilliseconds / 1000.0);
            
            // The order is updated after its devices may have been completed, so device completion
            // and the order's own completion are saved together.
            await _dailyMaintenanceWorkOrderRepository.UpdateAsync(workOrder).ConfigureAwait(false);
            
            Logger.LogInformation("工单提交：更新工单耗时({Time}s)", sw.ElapsedMilliseconds / 1000.0);
            
            // The DTO is built before saving and reflects the in-memory entity, including changes
            // not yet written.
            var workOrderDto = await this.MapToGetListOutputDtoWithDetailsAsync(workOrder).ConfigureAwait(false);
            
            Logger.LogInformation("工单提交：工单映射耗时({Time}s)", sw.ElapsedMilliseconds / 1000.0);
        
            // 手动保存变更，让后续事件获取的是最新的数据
            await unitOfWork.SaveChangesAsync().ConfigureAwait(false);
        
            Logger.LogInformation("工单提交：保存变更耗时({Time}s)", sw.ElapsedMilliseconds / 1000.0);
        
            // Completing commits the transaction; when an exception is thrown earlier, the unit of
            // work is disposed without completing and the submission is not committed.
            await unitOfWork.CompleteAsync().ConfigureAwait(false);
            
            sw.Stop();
            
            return workOrderDto;
        }

        // Reached only when the lock was not acquired.
        throw new UserFriendlyException("操作太频繁，请等待当前操作完成之后再操作");
    }
    
    /// <summary>
    /// 尝试完成，如果工单所有任务已提交，则完成工单
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task TryCompleteAsync(DailyMaintenanceWorkOrderTryCompleteInput input)
    {
        // Completes the order only when it has both real begin and end times and every result has
        // a completion time.
        var workOrder = await _dailyMaintenanceWorkOrderRepository.GetAsync(input.DailyMaintenanceWorkOrderId, includeDetails: true).ConfigureAwait(false);
        
        var workOrderResults = (await _dailyMaintenanceWorkOrderResultRepository.GetListAsync(x=>x.DailyMaintenanceWorkOrderId== workOrder.Id, includeDetails: true).ConfigureAwait(false));

        if (workOrder.RealBeginTime != null && workOrder.RealEndTime != null)
        {
            // With no results, All returns true, so an order with times set but no result rows
            // still reaches TryComplete.
            if (workOrderResults.All(x => x.CompleteTime!=null))
            {
                workOrder.TryComplete();
            }
        }
    }

    /// <summary>
    /// Assignment is refused once an executor exists or the order is Pending; the named executor
    /// and the listed team workers are then attached.
    /// </summary>
    public async Task AssignAsync(DailyMaintenanceWorkOrderAssignInput input)
    {
        var workOrder = await _dailyMaintenanceWorkOrderRepository.GetAsync(input.DailyMaintenanceWorkOrderId).ConfigureAwait(false);

        if (workOrder.Executor.HasValue || workOrder.State == DailyMaintenanceWorkOrderState.Pending)
        {
            throw new UserFriendlyException("工单已有人处理");
        }
        
        // Assign must run before any borrow request, because ApplyForBorrowAsync reads
        // Executor.Value.
        workOrder.Assign(input.Executor, input.ExecutorName);

        foreach (var dto in input.TeamWorkers)
        {
            workOrder.AddTeamWorker(new DailyMaintenanceWorkOrderTeamWorker(GuidGenerator.Create(), workOrder.Id, dto.Executor, dto.ExecutorName));
        }

        // With auto-borrow on, a borrow workflow starts as part of assignment, and its record is
        // saved by the update below.
        if (await _dailyMaintenanceSettingManager.IsAutoBorrowAsync().ConfigureAwait(false))
        {
            await this.ApplyForBorrowAsync(workOrder).ConfigureAwait(false);
        }

        await _dailyMaintenanceWorkOrderRepository.UpdateAsync(workOrder).ConfigureAwait(false);
    }

    /// <summary>
    /// Same as AssignAsync, except that the executor takes the order themselves and no team workers
    /// are added.
    /// </summary>
    public async Task GrabAsync(DailyMaintenanceWorkOrderGrabInput input)
    {
        var workOrder = await _dailyMaintenanceWorkOrderRepository.GetAsync(input.DailyMaintenanceWorkOrderId).ConfigureAwait(false);

        if (workOrder.Executor.HasValue || workOrder.State == DailyMaintenanceWorkOrderState.Pending)
        {
            throw new UserFriendlyException("工单已有人处理");
        }
        
        workOrder.Grab(input.Executor, input.ExecutorName);
        
        if (await _dailyMaintenanceSettingManager.IsAutoBorrowAsync().ConfigureAwait(false))
        {
            await this.ApplyForBorrowAsync(workOrder).ConfigureAwait(false);
        }
        
        await _dailyMaintenanceWorkOrderRepository.UpdateAsync(workOrder).ConfigureAwait(false);
    }

    /// <summary>
    /// Adds a helper to an order that has an executor and has not ended; there is no check for a
    /// helper who is already on the team.
    /// </summary>
    public async Task CooperateAsync(DailyMaintenanceWorkOrderCooperateInput input)
    {
        var workOrder = await _dailyMaintenanceWorkOrderRepository.GetAsync(input.DailyMaintenanceWorkOrderId).ConfigureAwait(false);

        if (!workOrder.Executor.HasValue)
        {
            throw new UserFriendlyException("工单还没有执行人，无法协助！");
        }
        
        // This relies on the order of state values: any state after WorkInProgress counts as
        // ended.
        if (workOrder.State > DailyMaintenanceWorkOrderState.WorkInProgress)
        {
            throw new UserFriendlyException("工单已经结束，无法协助！");
        }

        workOrder.AddTeamWorker(new DailyMaintenanceWorkOrderTeamWorker(GuidGenerator.Create(), workOrder.Id, input.Executor, input.ExecutorName));
        
        await _dailyMaintenanceWorkOrderRepository.UpdateAsync(workOrder).ConfigureAwait(false);
    }

    /// <summary>
    /// Lets the executor remove any helper, or lets a helper remove themselves, unless that helper
    /// is already recorded as an executor on any device.
    /// </summary>
    public async Task QuitAsync(DailyMaintenanceWorkOrderQuitInput input)
    {
        var workOrder = await _dailyMaintenanceWorkOrderRepository.GetAsync(input.DailyMaintenanceWorkOrderId).ConfigureAwait(false);

        // Calls without a logged-in user return quietly and change nothing.
        if (!CurrentUser.Id.HasValue)
        {
            return;
        }

        // 如果当前用户或所选的不是执行人也不是协助人，则抛出错误
        if (CurrentUser.Id.Value != workOrder.Executor.Value && CurrentUser.Id.Value != input.Executor)
        {
            throw new UserFriendlyException("["+input.ExecutorName+"]无法退出，你不是执行人或该协同人！");
        }

        // 判断设备是否整个工单是否分配给该协作人
        var teamWorkerExecuted = workOrder.Devices.SelectMany(x => x.Executors).Any(x => x.UserId == input.Executor);

        if (teamWorkerExecuted)
        {
            throw new UserFriendlyException("该协同人已执行，无法退出协同！");
        }
        
        workOrder.RemoveTeamWorker(input.Executor);
        
        await _dailyMaintenanceWorkOrderRepository.UpdateAsync(workOrder).ConfigureAwait(false);
    }

    /// <summary>
    /// Records a stop request for an order that has not ended, first saving the requested begin and
    /// end times; the stop time uses the local server clock.
    /// </summary>
    public async Task StopAsync(DailyMaintenanceWorkOrderStopInput input)
    {
        var workOrder = await _dailyMaintenanceWorkOrderRepository.GetAsync(input.DailyMaintenanceWorkOrderId).ConfigureAwait(false);

        if (workOrder.State > DailyMaintenanceWorkOrderState.WorkInProgress)
        {
            throw new UserFriendlyException($"工单已经已处理或已完成，无法发起暂停请求，当前状态[{workOrder.State}]！");
        }
        
        workOrder.SetBeginEndTime(input.BeginTime, input.EndTime);

        workOrder.TryStop(input.StopOperator, DateTime.Now, input.StopReason);
        
        await _dailyMaintenanceWorkOrderRepository.UpdateAsync(workOrder).ConfigureAwait(false);
    }

    /// <summary>
    /// Resumes only a paused order, restarting it before saving the new planned times.
    /// </summary>
    public async Task ContinueAsync(DailyMaintenanceWorkOrderContinueInput input)
    {
        var workOrder = await _dailyMaintenanceWorkOrderRepository.GetAsync(input.DailyMaintenanceWorkOrderId).ConfigureAwait(false);
        
        if (workOrder.State != DailyMaintenanceWorkOrderState.PauseInProgress)
        {
            throw new UserFriendlyException($"工单不在已暂停，当前状态[{workOrder.State}]！");
        }
        
        workOrder.Start();
        workOrder.SetBeginEndTime(input.BeginTime, input.EndTime);
        
        await _dailyMaintenanceWorkOrderRepository.UpdateAsync(workOrder).ConfigureAwait(false);
    }
    
    /// <summary>
    /// Starts work from Pending or PauseInProgress and records the real begin time supplied by the
    /// client.
    /// </summary>
    public async Task ExecuteAsync(DailyMaintenanceWorkOrderExecuteInput input)
    {
        var workOrder = await _dailyMaintenanceWorkOrderRepository.GetAsync(input.DailyMaintenanceWorkOrderId).ConfigureAwait(false);
        
        if (workOrder.State != DailyMaintenanceWorkOrderState.Pending && workOrder.State != DailyMaintenanceWorkOrderState.PauseInProgress)
        {
            throw new UserFriendlyException($"工单不在待处理或已暂停，当前状态[{workOrder.State}]！");
        }
        
        // When the setting requires borrowing before execution, the order must already be
        // borrowed; otherwise starting is refused.
        if (await _dailyMaintenanceSettingManager.IsStartAfterBorrowAsync().ConfigureAwait(false))
        {
            if (workOrder.IsBorrow() == false)
            {
                throw new UserFriendlyException("请借机后再执行");
            }
        }
        
        workOrder.Start();
        workOrder.SetRealBeginTime(input.RealBeginTime);

        await _dailyMaintenanceWorkOrderRepository.UpdateAsync(workOrder).ConfigureAwait(false);
    }
    
    
    /// <summary>
    /// Closes the order with the given operator and reason at the local server time, with no state
    /// check of its own before calling Close.
    /// </summary>
    public async Task CloseAsync(DailyMaintenanceWorkOrderCloseInput input)
    {
        var workOrder = await _dailyMaintenanceWorkOrderRepository.GetAsync(input.DailyMaintenanceWorkOrderId).ConfigureAwait(false);

        workOrder.Close(input.CloseOperator, DateTime.Now, input.CloseReason);
        
        await _dailyMaintenanceWorkOrderRepository.UpdateAsync(workOrder).ConfigureAwait(false);
    }

    /// <summary>
    /// Starts a borrow workflow on request, and is allowed only when borrowing is enabled in
    /// settings; if one already exists, no second workflow is started.
    /// </summary>
    public async Task<DailyMaintenanceWorkOrderDto> ManualApplyForBorrowAsync(Guid id)
    {
        var workOrder = await _dailyMaintenanceWorkOrderRepository.GetAsync(id).ConfigureAwait(false);
        
        if (await _dailyMaintenanceSettingManager.IsNeedBorrowAsync().ConfigureAwait(false) == false)
        {
            throw new UserFriendlyException("不能发起借机，请检查配置！");
        }
        
        await this.ApplyForBorrowAsync(workOrder).ConfigureAwait(false);
        
        await _dailyMaintenanceWorkOrderRepository.UpdateAsync(workOrder).ConfigureAwait(false);

        // Commits the ambient unit of work here, so the borrow record and the order update are
        // saved before the DTO is mapped and returned.
        await CurrentUnitOfWork.CompleteAsync().ConfigureAwait(false);

        return await this.MapToGetListOutputDtoWithDetailsAsync(workOrder).ConfigureAwait(false);
    }

    /// <summary>
    /// Starts the asset borrow workflow once per order and records its instance id and code, which
    /// later reads use for the borrow flags.
    /// </summary>
    private async Task ApplyForBorrowAsync(DailyMaintenanceWorkOrder workOrder)
    {
        // The existing borrow instance id acts as the guard, so calling this from assign, grab and
        // manual borrow starts at most one workflow.
        if (workOrder.GetBorrowProcessInstanceId() == null)
        {
            // Device ids come from each device's Group text, parsed as a Guid and de-duplicated;
            // for example, three devices sharing one group give a single id. Text that is not a
            // Guid makes Guid.Parse throw.
            var deviceIds = workOrder.Devices.Select(d => Guid.Parse(d.Group)).Distinct().ToList();

            var assetIds = await _deviceAppService.GetAssetIdsAsync(deviceIds).ConfigureAwait(false);

            // Requires the order to have an executor and an organization unit, because both are
            // read with .Value; the planned begin and end times set the borrow period.
            var flowableProcessInstanceDto = await _borrowAbpFlowableHelper.StartAssetBorrowFlowInstanceAsync(
                assetIds,
                "PM",
                workOrder.Id.ToString(),
                $"日常维保工单({workOrder.Code})借机流程",
                workOrder.Executor.Value,
                workOrder.OrganizationUnitId.Value,
                workOrder.BeginTime,
                workOrder.EndTime
            ).ConfigureAwait(false);

            // The workflow's string instance id is parsed back to a Guid for the record, which is
            // attributed to the current user at local server time.
            await _dailyMaintenanceWorkOrderManager.RecordBorrowReturnAsync(workOrder,CurrentUser.GetId(), DateTime.Now,  "",Guid.Parse(flowableProcessInstanceDto.ProcessInstanceId), flowableProcessInstanceDto.ProcessInstanceCode,"").ConfigureAwait(false);
        }
    }
}
