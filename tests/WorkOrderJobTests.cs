/*
 * Exercises the daily maintenance work order services end to end through the base class's
 * CallAsync helper. Each test raises a session of orders with a manual trigger of one plan. It
 * then drives them through assign, grab, cooperate, execute, stop, continue, submit, close and
 * try-complete, and checks the state, times, team and records left behind. The plan is drawn up on
 * the first trigger and cached in _plan, so later triggers in the same test reuse it. Refusals are
 * checked by the exact message the service raises.
 */
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Jalrinix.DailyMaintenanceManagement;

using AbpFlowable;
using DailyMaintenances;
using DailyMaintenances.Dtos;
using DailyMaintenanceWorkOrders;
using DailyMaintenanceWorkOrders.Dtos;
using Settings;
using static DailyMaintenanceWorkOrders.DailyMaintenanceWorkOrderState;

public class WorkOrderJobTests : DailyMaintenanceTestBase
{
    /// <summary>
    /// Read once for the class, so every relative date in a run shares the same midnight base.
    /// </summary>
    private static readonly DateTime Today = DateTime.Today;
    /// <summary>
    /// A fresh user id for each test. It is used both as the executor and as the caller in quit,
    /// and it differs from UserId, so counts by executor see only the orders this user took.
    /// </summary>
    private readonly Guid _worker = Guid.NewGuid();
    /// <summary>
    /// Null until the first trigger. xUnit builds a new instance for each test, so each test draws
    /// up its own plan.
    /// </summary>
    private DailyMaintenanceDto? _plan;

    /// <summary>
    /// firstDay and lastDay are day offsets from Today. The default 1..2 window lies ahead, while
    /// (-3, -2) has already ended, which is what makes an order time out. The list uses the same
    /// begin and end, which picks out this session's orders from earlier ones.
    /// </summary>
    private async Task<List<DailyMaintenanceWorkOrderDto>> TriggerSessionAsync(int firstDay = 1, int lastDay = 2)
    {
        var plan = _plan ??= await DrawUpPlanAsync();
        var (begin, end) = (Today.AddDays(firstDay), Today.AddDays(lastDay));
        await CallAsync<IDailyMaintenanceAppService>(s => s.ManualTriggerAsync(new() { DailyMaintenanceId = plan.Id, PlanBeginTime = begin, PlanEndTime = end }));
        // Sorting by the first device's id gives a stable order, so tests can address orders by
        // position.
        return [.. (await CallOrdersAsync(s => s.GetListAsync(new() { PlanBeginTime = begin, PlanEndTime = end }))).Items.OrderBy(order => order.Devices[0].DeviceId)];
    }

    private Task<T> CallOrdersAsync<T>(Func<IDailyMaintenanceWorkOrderAppService, Task<T>> action) => CallAsync(action);

    /// <summary>
    /// The optional userId runs the call as another user, which QuitAsync needs.
    /// </summary>
    private Task CallOrdersAsync(Func<IDailyMaintenanceWorkOrderAppService, Task> action, Guid? userId = null) => CallAsync(action, userId);

    private Task<DailyMaintenanceWorkOrderDto> GetOrderAsync(Guid id) => CallOrdersAsync(s => s.GetAsync(id));

    /// <summary>
    /// Names _worker both as executor and as the only team worker, "Bob".
    /// </summary>
    private Task AssignAsync(Guid id)
        => CallOrdersAsync(s => s.AssignAsync(new() { DailyMaintenanceWorkOrderId = id, Executor = _worker, TeamWorkers = [new() { Executor = _worker, ExecutorName = "Bob" }] }));

    /// <summary>
    /// The RealBeginTime sent here is what a paused order later reports.
    /// </summary>
    private Task ExecuteAsync(Guid id) => CallOrdersAsync(s => s.ExecuteAsync(new() { DailyMaintenanceWorkOrderId = id, RealBeginTime = Today }));

    /// <summary>
    /// The reason "broken" becomes the close's operate record reason.
    /// </summary>
    private Task CloseAsync(Guid id) => CallOrdersAsync(s => s.CloseAsync(new() { DailyMaintenanceWorkOrderId = id, CloseReason = "broken" }));

    // Submits every item with a photo; unless allOk, the second is not OK.
    private Task SubmitAsync(Guid id, Guid deviceId, bool allOk = true, Guid? itemId = null) => CallOrdersAsync(s => s.SubmitWorkOrderResultsAsync(new()
    {
        DailyMaintenanceWorkOrderId = id, Devices = [new() { DeviceId = deviceId, Results = [.. ItemIds.Select((item, index) => new SubmitWorkOrderResultDto
        {
            CompanyListDataItemId = itemId ?? item, IsOk = allOk || index == 0, Attachments = [new() { FileToken = "photo", FileName = "photo" }]
        })] }]
    }));

    /// <summary>
    /// Maps each listed order to its index in orders, or -1 if absent, and sorts the result
    /// ascending. The check therefore ignores the list's own sorting: a list of orders[5] then
    /// orders[1] yields [1, 5].
    /// </summary>
    private async Task<List<int>> ListPositionsAsync(List<DailyMaintenanceWorkOrderDto> orders, DailyMaintenanceWorkOrderGetListInput input)
        => [.. (await CallOrdersAsync(s => s.GetListAsync(input))).Items.Select(listed => orders.FindIndex(order => order.Id == listed.Id)).Order()];

    [Fact]
    public async Task Manual_trigger_makes_an_order_a_device_that_get_and_get_by_device_show()
    {
        // The later future session adds orders for the same devices, so the lookup by package and
        // device must still resolve to the past order.
        var orders = await TriggerSessionAsync(-3, -2);
        await TriggerSessionAsync();
        // One order per device, each carrying exactly one device, in DeviceIds order.
        Assert.Equal(DeviceIds, orders.Select(order => order.Devices.Single().DeviceId));
        Assert.Equal(orders[1].Id, (await CallOrdersAsync(s => s.GetByDeviceIdAsync(orders[1].DailyMaintenancePackageId, DeviceIds[1]))).Id);
        var order = await GetOrderAsync(orders[1].Id);
        Assert.Equal(_plan!.Code, order.DailyMaintenanceCode);
        // The window ended two days ago, so the order counts as timed out.
        Assert.True(order.IsTimeOut);
        // There is one result per SOP item, in ItemIds order.
        Assert.Equal(ItemIds, order.Devices.Single().Results.Select(result => result.DailyMaintenanceDeviceSop!.CompanyListDataItemId));
    }

    [Fact]
    public async Task List_and_count_filter_sort_page_count_devices_and_take_child_units()
    {
        var orders = await TriggerSessionAsync();
        // Both the code filter and the device filter isolate orders[1] alone.
        Assert.Equal([1], await ListPositionsAsync(orders, new() { Filter = orders[1].Code }));
        Assert.Equal([1], await ListPositionsAsync(orders, new() { DeviceId = DeviceIds[1] }));
        // With two orders sorted by Code descending, skipping one leaves the lowest code.
        // IncludeDetails false leaves Results empty while DeviceCount still arrives in
        // ExtraProperties.
        var last = Assert.Single((await CallOrdersAsync(s => s.GetListAsync(new() { Sorting = "Code desc", SkipCount = 1, IncludeDetails = false }))).Items);
        Assert.Equal(orders.Min(order => order.Code), last.Code);
        Assert.Equal(1, last.ExtraProperties["DeviceCount"]);
        Assert.Empty(last.Devices[0].Results);
        // The unit itself holds no orders (count 0), but with IncludeChildOrgs both orders are
        // found below it (count 2).
        var plant = Guid.Parse("3a0f0000-0000-0000-0000-000000000001");
        Assert.Equal(0, await CallOrdersAsync(s => s.GetListCountAsync(new() { OrganizationUnitId = plant })));
        Assert.Equal(2, await CallOrdersAsync(s => s.GetListCountAsync(new() { OrganizationUnitIds = [plant], IncludeChildOrgs = true })));
    }

    [Fact]
    public async Task Cooperate_and_quit_change_the_team_until_close_ends_the_order()
    {
        // CooperateAsync always names _worker. After _worker quits and rejoins, the team still
        // ends with _worker as its single member.
        var id = (await TriggerSessionAsync())[0].Id;
        Task CooperateAsync() => CallOrdersAsync(s => s.CooperateAsync(new() { DailyMaintenanceWorkOrderId = id, Executor = _worker, ExecutorName = "Bob" }));
        Task QuitAsync(Guid userId) => CallOrdersAsync(s => s.QuitAsync(new() { DailyMaintenanceWorkOrderId = id, Executor = _worker }), userId);
        await AssertRefusedAsync(CooperateAsync, "工单还没有执行人，无法协助！");
        await AssignAsync(id);
        // UserId is neither executor nor helper, so its quit is refused. The next call quits as
        // _worker itself.
        await AssertRefusedAsync(() => QuitAsync(UserId), "[]无法退出，你不是执行人或该协同人！");
        await QuitAsync(_worker);
        await CooperateAsync();
        // Closing writes one operate record, and after it cooperation is refused as the order has
        // ended.
        await CloseAsync(id);
        var closed = await GetOrderAsync(id);
        Assert.Equal(_worker, closed.TeamWorkers.Single().Executor);
        Assert.Equal(Closed, closed.State);
        Assert.Equal("broken", closed.OperateRecords.Single().OperateReason);
        await AssertRefusedAsync(CooperateAsync, "工单已经结束，无法协助！");
    }

    [Fact]
    public async Task Execute_starts_stop_pauses_and_continue_resumes_an_order()
    {
        // StopAsync sets EndTime to Today plus endDay, and ContinueAsync moves it six days out.
        var id = (await TriggerSessionAsync())[0].Id;
        Task StopAsync(int endDay = 0) => CallOrdersAsync(s => s.StopAsync(new() { DailyMaintenanceWorkOrderId = id, StopReason = "no parts", EndTime = Today.AddDays(endDay) }));
        Task ContinueAsync() => CallOrdersAsync(s => s.ContinueAsync(new() { DailyMaintenanceWorkOrderId = id, EndTime = Today.AddDays(6) }));
        // Executing an unassigned order is refused, and the message names the current state.
        await AssertRefusedAsync(() => ExecuteAsync(id), "工单不在待处理或已暂停，当前状态[Unassigned]！");
        await AssignAsync(id);
        await ExecuteAsync(id);
        // Stop moves the order to PauseInProgress. It keeps RealBeginTime from execute, takes
        // EndTime from the stop, and stores the reason in ExtraProperties.
        await StopAsync();
        var paused = await GetOrderAsync(id);
        Assert.Equal(PauseInProgress, paused.State);
        Assert.Equal(Today, paused.RealBeginTime);
        Assert.Equal(Today, paused.EndTime);
        Assert.Equal("no parts", paused.ExtraProperties["StopReason"]);
        // A paused order has not ended: it takes a helper and is stopped again with new times.
        await CallOrdersAsync(s => s.CooperateAsync(new() { DailyMaintenanceWorkOrderId = id, Executor = Guid.NewGuid(), ExecutorName = "Carl" }));
        // A second stop while paused is accepted and moves EndTime to tomorrow. The team now holds
        // Bob and Carl.
        await StopAsync(1);
        var stoppedAgain = await GetOrderAsync(id);
        Assert.Equal(2, stoppedAgain.TeamWorkers.Count);
        Assert.Equal(Today.AddDays(1), stoppedAgain.EndTime);
        // Execute accepts the paused order. After another stop, ContinueAsync returns it to
        // WorkInProgress with the new EndTime, and a second continue is refused as it is no longer
        // paused.
        await ExecuteAsync(id);
        await StopAsync();
        await ContinueAsync();
        var resumed = await GetOrderAsync(id);
        Assert.Equal(WorkInProgress, resumed.State);
        Assert.Equal(Today.AddDays(6), resumed.EndTime);
        await AssertRefusedAsync(ContinueAsync, "工单不在已暂停，当前状态[WorkInProgress]！");
        await CloseAsync(id);
        // A closed order refuses a stop.
        await AssertRefusedAsync(() => StopAsync(), "工单已经已处理或已完成，无法发起暂停请求，当前状态[Closed]！");
    }

    [Fact]
    public async Task Submit_completes_devices_whose_results_are_all_ok_and_then_the_order()
    {
        // With OnlyOneOrder, the trigger yields a single order holding both devices.
        await CallAsync<IDailyMaintenanceSettingAppService>(s => s.SetDailyMaintenancePackageSettingAsync(new() { OnlyOneOrder = true }));
        var id = Assert.Single(await TriggerSessionAsync()).Id;
        // Device 0 gets a failing second result and stays incomplete, while device 1 is all OK and
        // completes. The order stays Unassigned because not every device is done.
        await SubmitAsync(id, DeviceIds[0], allOk: false);
        await SubmitAsync(id, DeviceIds[1]);
        var partly = await GetOrderAsync(id);
        Assert.Equal(Unassigned, partly.State);
        Assert.Equal(DeviceIds[1], partly.Devices.Single(device => device.IsCompleted).DeviceId);
        var notOk = partly.Devices.Single(device => device.DeviceId == DeviceIds[0]).Results[1];
        Assert.False(notOk.IsOk);
        Assert.Equal("photo", notOk.Attachments.Single().FileToken);
        // After assign and execute, an all-OK resubmission for device 0 completes the order. Its
        // window is still ahead, so it is not timed out.
        await AssignAsync(id);
        await ExecuteAsync(id);
        await SubmitAsync(id, DeviceIds[0]);
        var completed = await GetOrderAsync(id);
        Assert.Equal(Completed, completed.State);
        Assert.NotNull(completed.RealEndTime);
        Assert.False(completed.IsTimeOut);
        // Begun and ended with every result in: TryComplete completes it again after a close.
        await CloseAsync(id);
        await CallOrdersAsync(s => s.TryCompleteAsync(new() { DailyMaintenanceWorkOrderId = id }));
        Assert.Equal(Completed, (await GetOrderAsync(id)).State);
        // Refused for a device not in the order, and for an item id not among the device's
        // results.
        await AssertRefusedAsync(() => SubmitAsync(id, Guid.Empty), $"设备({Guid.Empty})不在工单中");
        await AssertRefusedAsync(() => SubmitAsync(id, DeviceIds[0], itemId: Guid.Empty), "设备()不存在结果项()");
    }

    [Fact]
    public async Task Assign_and_grab_set_the_executor_refuse_a_taken_order_and_start_borrows()
    {
        var orders = await TriggerSessionAsync();
        // Assign also creates a team worker row that the team worker service finds by order,
        // executor and name.
        await AssignAsync(orders[0].Id);
        Assert.Single((await CallAsync((IDailyMaintenanceWorkOrderTeamWorkerAppService s) => s.GetListAsync(new() { DailyMaintenanceWorkOrderId = orders[0].Id, Executor = _worker, ExecutorName = "Bob" }))).Items);
        Task ApplyForBorrowAsync() => CallOrdersAsync(s => s.ManualApplyForBorrowAsync(orders[0].Id));
        // Borrowing is refused under default settings. Once the borrow flags are on, a manual
        // borrow on the assigned order opens one process task.
        await AssertRefusedAsync(ApplyForBorrowAsync, "不能发起借机，请检查配置！");
        await CallAsync<IDailyMaintenanceSettingAppService>(s => s.SetDailyMaintenanceWorkOrderSettingAsync(new() { AutoBorrow = true, Borrow = true, StartAfterBorrow = true }));
        await ApplyForBorrowAsync();
        Assert.Single((await GetOrderAsync(orders[0].Id)).ProcessTaskDtos);
        // Grabbing orders[1] makes _worker its executor, so _worker now executes both orders. With
        // borrowing enabled, the grab also starts a borrow process assigned to _worker, and its
        // instance id appears in both the operate record and ExtraProperties.
        await CallOrdersAsync(s => s.GrabAsync(new() { DailyMaintenanceWorkOrderId = orders[1].Id, Executor = _worker }));
        Assert.Equal(2, await CallOrdersAsync(s => s.GetListCountAsync(new() { Executor = _worker })));
        var borrowing = await GetOrderAsync(orders[1].Id);
        Assert.Equal($"{_worker}", borrowing.ProcessTaskDtos.Single().Assignee);
        Assert.Equal($"{borrowing.OperateRecords.Single().ProcessInstanceId}", borrowing.ExtraProperties["BorrowProcessInstanceId"]);
        // The grabbed order cannot be executed while its borrow is pending, and both grab and
        // assign refuse an order that already has an executor.
        await AssertRefusedAsync(() => ExecuteAsync(orders[1].Id), "请借机后再执行");
        await AssertRefusedAsync(() => CallOrdersAsync(s => s.GrabAsync(new() { DailyMaintenanceWorkOrderId = orders[0].Id })), "工单已有人处理");
        await AssertRefusedAsync(() => AssignAsync(orders[1].Id), "工单已有人处理");
    }

    [Fact]
    public async Task Crud_changes_an_order_and_its_device_links_a_work_order_once()
    {
        var order = (await TriggerSessionAsync())[1];
        // Creates a work order on the triggered order's plan, renames it and deletes it. The count
        // of 0 for "#" then shows the deleted order is gone and no triggered code matches.
        var input = new CreateUpdateDailyMaintenanceWorkOrderDto { Code = "#A", DailyMaintenanceId = order.DailyMaintenanceId };
        var created = await CallOrdersAsync(s => s.CreateAsync(input));
        Assert.Equal("#A", created.Code);
        input.Code = "#B";
        Assert.Equal("#B", (await CallOrdersAsync(s => s.UpdateAsync(created.Id, input))).Code);
        await CallOrdersAsync(s => s.DeleteAsync(created.Id));
        Assert.Equal(0, await CallOrdersAsync(s => s.GetListCountAsync(new() { Filter = "#" })));
        var repairOrderId = Guid.NewGuid();
        Task LinkAsync() => CallAsync<IDailyMaintenanceWorkOrderDeviceAppService>(s => s.LinkWorkOrderAsync(new() { DailyMaintenanceWorkOrderDeviceId = order.Devices[0].Id, WorkOrderId = repairOrderId, WorkOrderCode = "WO-1" }));
        // Linking the same repair order twice leaves a single link.
        await LinkAsync();
        await LinkAsync();
        var devices = await CallAsync((IDailyMaintenanceWorkOrderDeviceAppService s) => s.GetListAsync(new() { DailyMaintenanceWorkOrderId = order.Id, DeviceId = DeviceIds[1], DevicePosition = "bay", DeviceOrganizationUnit = "3a0f" }));
        Assert.Equal(repairOrderId, devices.Items.Single().WorkOrders.Single().WorkOrderId);
    }

    [Fact]
    public async Task Quick_states_and_states_list_select_by_state_and_deferral()
    {
        // Three sessions give six orders, two per window, sorted by device: positions 0 and 1
        // ended three days ago, 2 and 3 ended one day ago, and 4 and 5 lie ahead.
        var orders = (await TriggerSessionAsync(-3, -2)).Concat(await TriggerSessionAsync(-2, -1)).Concat(await TriggerSessionAsync()).ToList();
        await CloseAsync(orders[0].Id);
        await AssignAsync(orders[2].Id);
        await ExecuteAsync(orders[2].Id);
        // orders[3] carries DeviceIds[1] alone, so an all-OK submit for that device completes it.
        await SubmitAsync(orders[3].Id, DeviceIds[1]);
        await CloseAsync(orders[4].Id);
        // Starts a "Result" approval on orders[1] and a "Stop" approval on orders[5] under UserId.
        // These are the two orders quick state 5 picks.
        foreach (var (position, approval) in new[] { (1, "Result"), (5, "Stop") })
            ServiceProvider.GetRequiredService<ProcessInstanceStore>().Start(orders[position].Id.ToString(), "DailyMaintenanceManagement.DailyMaintenanceWorkOrder." + approval, "", UserId.ToString());
        // Past their end: 0 closed, 1 unassigned, 2 in progress, 3 completed; in time: 4 closed, 5 unassigned.
        int[][] expectedByQuickState =
        [
            [5],          // 0: in time, not ended
            [1],          // 1: deferred, not started
            [1, 2],       // 2: deferred, not finished
            [0, 3],       // 3: deferred and ended
            [0],          // 4: deferred and closed
            [1, 5]        // 5: awaiting my approval
        ];
        // Each quick state from 0 to 5 is checked against its expected positions.
        for (var quickState = 0; quickState < 6; quickState++)
            Assert.Equal(expectedByQuickState[quickState], await ListPositionsAsync(orders, new() { QuickState = quickState }));
        // Quick state 5 depends on the caller: UserId sees both approvals, while _worker sees
        // none.
        foreach (var (userId, count) in new[] { (UserId, 2), (_worker, 0) })
            Assert.Equal(count, await CallAsync((IDailyMaintenanceWorkOrderAppService s) => s.GetListCountAsync(new() { QuickState = 5 }), userId));
        // States takes a comma-separated list of numeric state values. Unassigned or Completed
        // selects orders 1, 3 and 5.
        Assert.Equal([1, 3, 5], await ListPositionsAsync(orders, new() { States = $"{(int)Unassigned},{(int)Completed}" }));
    }
}
