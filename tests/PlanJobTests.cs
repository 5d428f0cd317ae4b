/*
 * Drives the daily-maintenance plan services through DailyMaintenanceTestBase, covering draw-up
 * and its background job, list filters, the publish and cancel-publish guard on edits, manual
 * triggers that produce work orders and results as the settings ask, article binding, the lookup,
 * snapshots and versions, settings, and the sample service. Every step is a separate CallAsync, so
 * it commits in its own unit of work before the next step reads it. Within each test the order of
 * calls matters, because publishing, drawing up and triggering change what later calls accept or
 * return.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;
using Xunit;

namespace Jalrinix.DailyMaintenanceManagement;

using DailyMaintenances;
using DailyMaintenances.Dtos;
using DailyMaintenancePackages;
using DailyMaintenanceWorkOrderResults;
using DailyMaintenanceWorkOrders;
using EntityFrameworkCore;
using Samples;
using Settings;
using Settings.Dtos;

public class PlanJobTests : DailyMaintenanceTestBase
{
    /// <summary>
    /// Fixing the service type to IDailyMaintenanceAppService lets the lambdas below infer their
    /// parameter type.
    /// </summary>
    private Task<T> CallPlansAsync<T>(Func<IDailyMaintenanceAppService, Task<T>> action) => CallAsync(action);

    private Task CallPlansAsync(Func<IDailyMaintenanceAppService, Task> action) => CallAsync(action);

    private Task<DailyMaintenanceDto> GetPlanAsync(Guid id) => CallPlansAsync(plans => plans.GetAsync(id));

    private Task TriggerAsync(Guid planId) => CallPlansAsync(plans => plans.ManualTriggerAsync(new() { DailyMaintenanceId = planId }));

    /// <summary>
    /// TotalCount counts every match while Items holds only one page, so both are checked. Names
    /// are compared in order.
    /// </summary>
    private async Task AssertListedAsync(DailyMaintenanceGetListInput input, int totalCount, params string[] names)
    {
        var page = await CallPlansAsync(plans => plans.GetListAsync(input));
        Assert.Equal(totalCount, page.TotalCount);
        Assert.Equal(names, page.Items.Select(plan => plan.Name));
    }

    private Task AssertPlansRefuseAsync(Func<IDailyMaintenanceAppService, Task> call, string message)
        => AssertRefusedAsync(() => CallPlansAsync(call), message);

    [Fact]
    public async Task DrawUp_gives_each_device_its_SOPs_and_refusals_answer_the_codes_own_messages()
    {
        // This plan is Cron-type, which is why the manual trigger below is refused; the same call
        // succeeds on the None-type plans of later tests.
        var plan = await DrawUpPlanAsync("Scheduled", DailyMaintenanceCronType.Cron);
        Assert.True(plan.IsEnabled);
        Assert.NotEmpty(plan.Code);
        // Order() makes the check independent of the order in which devices come back.
        Assert.Equal(["DEV-001", "DEV-002"], plan.Devices.Select(device => device.DeviceCode).Order());
        // Both items are expected on every device, in ItemIds order.
        Assert.All(plan.Devices, device => Assert.Equal(ItemIds, device.Sops.Select(sop => sop.CompanyListDataItemId)));
        // Each refusal checks the service's exact message: plain create is refused in favour of
        // drawing up; a new draw-up reusing plan.Code is refused; a cron with no device ids is
        // refused; a manual trigger on a Cron plan is refused; binding an empty article list is
        // refused.
        await AssertPlansRefuseAsync(plans => plans.CreateAsync(new()), "请使用编制接口创建维保方案！");
        await AssertPlansRefuseAsync(plans => plans.DrawUpAsync(new() { Code = plan.Code }), "编码已被使用！");
        await AssertPlansRefuseAsync(plans => plans.DrawUpAsync(new() { Crons = [new() { Name = "Morning round" }] }), "时间策略的设备不可为空!");
        await AssertPlansRefuseAsync(plans => plans.ManualTriggerAsync(new() { DailyMaintenanceId = plan.Id }), "请使用job服务进行调度！");
        await AssertPlansRefuseAsync(plans => plans.BindArticleAsync(new()), "文章列表不能为空");
        // Version 9.9 was never snapshotted, so enabling it finds nothing.
        await Assert.ThrowsAsync<EntityNotFoundException>(() => CallAsync((IDailyMaintenanceSnapshotAppService snapshots) => snapshots.EnableSnapshotAsync(plan.Id, "9.9")));
    }

    [Fact]
    public async Task Plan_device_created_with_one_SOP_gets_the_other_on_redraw_and_is_updated_and_deleted()
    {
        var plan = await DrawUpPlanAsync();
        // Added by hand with only the second item's SOP, so the redraw has something to fill in.
        var device = await CallAsync((IDailyMaintenanceDeviceAppService devices) => devices.CreateAsync(new()
        {
            DailyMaintenanceId = plan.Id, DeviceName = "Press", DeviceCode = "PRESS", Group = "Line A", Sort = -1, DeviceModelId = plan.DeviceModels[0].DeviceModelId,
            DeviceModelName = "M1", Sops = [new() { CompanyListDataItemId = ItemIds[1], CompanyListDataItemSort = 1 }]
        }));
        // Runs the draw-up job again on the existing plan; the wait below sees it through.
        await CallPlansAsync(plans => plans.ManualTriggerDrawUpAsync(plan.Id));
        // Sort -1 puts it first; the redraw adds the first item's SOP, sorted before the second.
        var redrawnDevice = (await WaitUntilDrawnUpAsync(plan.Id)).Devices[0];
        // The same id shows the redraw kept the hand-made device instead of replacing it.
        Assert.Equal(device.Id, redrawnDevice.Id);
        Assert.Equal(ItemIds, redrawnDevice.Sops.Select(sop => sop.CompanyListDataItemId));
        await CallAsync((IDailyMaintenanceDeviceAppService devices) => devices.UpdateAsync(device.Id, new() { Sort = 5 }));
        Assert.Equal(5, (await CallAsync((IDailyMaintenanceDeviceAppService devices) => devices.GetAsync(device.Id))).Sort);
        await CallAsync((IDailyMaintenanceDeviceAppService devices) => devices.DeleteAsync(device.Id));
        // Two remain after the delete: the two devices from the original draw-up.
        Assert.Equal(2, (await CallAsync((IDailyMaintenanceDeviceAppService devices) => devices.GetListAsync(new() { DailyMaintenanceId = plan.Id }))).TotalCount);
    }

    [Fact]
    public async Task Plans_are_listed_by_filter_unit_state_and_schedule_sorted_and_paged()
    {
        var lineA = await DrawUpPlanAsync("A1");
        var lineB = await DrawUpPlanAsync("B1", DailyMaintenanceCronType.Cron);
        // Only B1 is published, so the State and CronTypeIsNone filters below each pick one plan.
        await CallPlansAsync(plans => plans.PublishAsync(lineB.Id));
        // Unsorted lists put the newest first.
        await AssertListedAsync(new() { OrganizationUnitId = UnitId, AuditState = DailyMaintenanceAuditState.None }, 2, "B1", "A1");
        await AssertListedAsync(new() { Filter = lineB.Code }, 1, "B1");
        // A plan id given as the unit matches no plan, showing the filter compares units.
        await AssertListedAsync(new() { OrganizationUnitId = lineA.Id }, 0);
        await AssertListedAsync(new() { AuditState = DailyMaintenanceAuditState.Auditing }, 0);
        await AssertListedAsync(new() { State = DailyMaintenanceState.Published }, 1, "B1");
        await AssertListedAsync(new() { CronTypeIsNone = true }, 1, "A1");
        // Name sort with a page of one gives A1, while TotalCount still counts both.
        await AssertListedAsync(new() { Sorting = "Name", MaxResultCount = 1 }, 2, "A1");
        // Skipping the newest plan leaves A1.
        await AssertListedAsync(new() { SkipCount = 1 }, 2, "A1");
    }

    [Fact]
    public async Task Update_is_refused_from_publish_until_cancel_publish_and_delete_disables()
    {
        var plan = await DrawUpPlanAsync();
        var update = new UpdateDailyMaintenanceDto { Name = "Line B", Description = "Oil", OrganizationUnitId = Guid.NewGuid(), BeginTime = DateTime.Today, EndTime = DateTime.Today.AddDays(1) };
        // Guid.Empty makes each call anonymous, so all four must fail authorization before any
        // state changes.
        foreach (var call in new Func<IDailyMaintenanceAppService, Task>[] { plans => plans.GetAsync(plan.Id), plans => plans.GetListAsync(new()), plans => plans.UpdateAsync(plan.Id, update), plans => plans.DeleteAsync(plan.Id) })
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => CallAsync(call, Guid.Empty));
        await CallPlansAsync(plans => plans.PublishAsync(plan.Id));
        // Publishing gives the plan its first version.
        Assert.Equal("1.0", (await GetPlanAsync(plan.Id)).Version);
        await AssertPlansRefuseAsync(plans => plans.UpdateAsync(plan.Id, update), "任务在审核或已发布，不能编辑！");
        await CallPlansAsync(plans => plans.CancelPublishAsync(plan.Id));
        await CallPlansAsync(plans => plans.UpdateAsync(plan.Id, update));
        // The update is the expected side, so each of its values must be read back on the plan.
        Assert.Equivalent(update, await GetPlanAsync(plan.Id));
        await CallPlansAsync(plans => plans.DeleteAsync(plan.Id));
        // Delete only disables the plan; it stays readable.
        Assert.False((await GetPlanAsync(plan.Id)).IsEnabled);
    }

    [Theory]
    [InlineData(false, 2)]
    [InlineData(true, 1)]
    public async Task Manual_trigger_makes_the_orders_the_session_settings_ask_for(bool onlyOneOrder, int orderCount)
    {
        // AutoAffirm is set opposite to OnlyOneOrder, so the two cases also differ in that
        // setting.
        var written = new DailyMaintenancePackageSettingDto { AutoAffirm = !onlyOneOrder, OnlyOneOrder = onlyOneOrder };
        await CallAsync((IDailyMaintenanceSettingAppService settings) => settings.SetDailyMaintenancePackageSettingAsync(written));
        Assert.Equivalent(written, await CallAsync((IDailyMaintenanceSettingAppService settings) => settings.GetDailyMaintenancePackageSettingAsync()));
        await TriggerAsync((await DrawUpPlanAsync()).Id);
        // includeDetails is true so each order's Devices are loaded for the sum below.
        var orders = await CallAsync((IDailyMaintenanceWorkOrderRepository repository) => repository.GetListAsync(order => true, true));
        // With OnlyOneOrder both devices share one order; without it each device gets its own,
        // giving 2.
        Assert.Equal(orderCount, orders.Count);
        Assert.Equal(2, orders.Sum(order => order.Devices.Count));
        // Two devices with two items each give 4 results in either case.
        Assert.Equal(4, await CallAsync((IDailyMaintenanceWorkOrderResultRepository repository) => repository.CountAsync(result => true)));
    }

    [Fact]
    public async Task Articles_are_bound_and_unbound()
    {
        var plan = await DrawUpPlanAsync();
        var (oiling, cleaning) = (Guid.NewGuid(), Guid.NewGuid());
        await CallPlansAsync(plans => plans.BindArticleAsync(new() { DailyMaintenanceId = plan.Id, Articles = [new() { ArticleId = oiling, ArticleTitle = "Oil" }, new() { ArticleId = cleaning, ArticleTitle = "Clean" }] }));
        // Unbinding one of the two leaves only the cleaning article.
        await CallPlansAsync(plans => plans.UnBindArticlesAsync(new() { DailyMaintenanceId = plan.Id, ArticleIds = [oiling] }));
        Assert.Equal(cleaning, (await GetPlanAsync(plan.Id)).Articles.Single().ArticleId);
    }

    [Fact]
    public async Task Lookup_lists_a_plan_once_with_both_its_sessions()
    {
        var plan = await DrawUpPlanAsync();
        // Each trigger adds a session, so the plan should carry two.
        await TriggerAsync(plan.Id);
        await TriggerAsync(plan.Id);
        var found = await CallAsync((IDailyMaintenanceLookupAppService lookup)
            => lookup.GetListWithRecordsAsync(new() { Year = DateTime.Now.Year, OrganizationUnitId = UnitId, CronType = DailyMaintenanceCronType.None, Filter = "Line" }));
        Assert.Equal(2, Assert.Single(found.Items).Packages.Count);
    }

    [Fact]
    public async Task Snapshots_store_each_version_once_and_the_plan_reads_or_enables_one()
    {
        var plan = await DrawUpPlanAsync();
        // Both snapshot calls must fail authorization for an anonymous user.
        foreach (var call in new Func<IDailyMaintenanceSnapshotAppService, Task>[] { snapshots => snapshots.PublishSnapshotAsync(plan.Id), snapshots => snapshots.EnableSnapshotAsync(plan.Id, "1.0") })
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => CallAsync(call, Guid.Empty));
        await CallAsync((IDailyMaintenanceSnapshotAppService snapshots) => snapshots.PublishSnapshotAsync(plan.Id));
        // Snapshotted before publishing, the plan has no version yet, so the snapshot's Version is
        // null.
        Assert.Null(Assert.Single((await CallAsync((IDailyMaintenanceSnapshotAppService snapshots) => snapshots.GetListAsync(new()))).Items).Version);
        await CallPlansAsync(plans => plans.PublishAsync(plan.Id));
        await CallPlansAsync(plans => plans.CreateSnapshotAsync(new()));
        // Redrawing under the plan's own id may reuse its code, unlike the new draw-up refused in
        // the first test, and it adds a cron for the first device only.
        await CallPlansAsync(plans => plans.DrawUpAsync(new() { DailyMaintenanceId = plan.Id, Code = plan.Code, Crons = [new() { Name = "Morning round", DeviceIds = [DeviceIds[0]] }] }));
        var revised = await WaitUntilDrawnUpAsync(plan.Id);
        // The redraw moves the published 1.0 on to 1.1.
        Assert.Equal("1.1", revised.Version);
        Assert.Equal(DeviceIds[0], revised.Crons.Single().DeviceIds.Single());
        await CallAsync((IDailyMaintenanceSnapshotAppService snapshots) => snapshots.PublishSnapshotAsync(plan.Id));
        await CallPlansAsync(plans => plans.CreateSnapshotAsync(new()));
        // Single shows that version 1.1 is stored once, even though both snapshot calls ran for
        // it.
        var secondVersion = Assert.Single((await CallAsync((IDailyMaintenanceSnapshotAppService snapshots)
            => snapshots.GetListAsync(new() { DailyMaintenanceId = plan.Id, Version = "1.1" }))).Items);
        Assert.Contains("Morning round", (await CallAsync((IDailyMaintenanceSnapshotAppService snapshots) => snapshots.GetAsync(secondVersion.Id))).Content);
        // The 1.0 snapshot was taken before the cron existed.
        Assert.Empty((await CallAsync((IDailyMaintenanceSnapshotAppService snapshots) => snapshots.GetByVersionAsync(plan.Id, "1.0"))).Crons);
        // Enabling the older snapshot brings the plan back to version 1.0.
        await CallAsync((IDailyMaintenanceSnapshotAppService snapshots) => snapshots.EnableSnapshotAsync(plan.Id, "1.0"));
        Assert.Equal("1.0", (await GetPlanAsync(plan.Id)).Version);
    }

    [Fact]
    public async Task Work_order_settings_read_back_alike_in_the_domain()
    {
        var written = new DailyMaintenanceWorkOrderSettingDto { AutoDispatch = true, AutoBorrow = true, StartAfterBorrow = true };
        await CallAsync((IDailyMaintenanceSettingAppService settings) => settings.SetDailyMaintenanceWorkOrderSettingAsync(written));
        Assert.Equivalent(written, await CallAsync((IDailyMaintenanceSettingAppService settings) => settings.GetDailyMaintenanceWorkOrderSettingAsync()));
        // The anonymous object is the expected side, so each of its three values must equal the
        // property of the same name in written.
        Assert.Equivalent(await CallAsync(async (IDailyMaintenanceSettingManager manager) => new
        {
            AutoBorrow = await manager.IsAutoBorrowAsync(), Borrow = await manager.IsNeedBorrowAsync(), StartAfterBorrow = await manager.IsStartAfterBorrowAsync()
        }), written);
    }

    [Fact]
    public async Task Sample_answers_42_enqueues_the_days_statistic_and_deletes_all()
    {
        Assert.Equal(42, (await CallAsync((ISampleAppService sample) => sample.GetAsync())).Value);
        Assert.Equal(42, (await CallAsync((ISampleAppService sample) => sample.GetAuthorizedAsync())).Value);
        await CallAsync((ISampleAppService sample) => sample.StatisticAsync(new DateTime(2026, 12, 14, 15, 30, 0)));
        // The statistic runs as a background job after the call returns, so the test waits up to
        // 10 seconds for the recorder to receive it.
        var statistic = await ServiceProvider.GetRequiredService<StatisticJobRecorder>().Received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // The tenant comes from CallAsync, and the time of day is dropped to leave the start of
        // the day.
        Assert.Equal((TenantId, new DateTime(2026, 12, 14)), (statistic.TenantId, statistic.StatisticTime));
        // Triggering a drawn-up plan puts rows in all four tables, so the delete below has
        // something to remove.
        await TriggerAsync((await DrawUpPlanAsync()).Id);
        await CallAsync((ISampleAppService sample) => sample.DeleteAllAsync());
        // Counts go through the DbContext directly, so the check does not depend on the
        // application services.
        Task<int> CountAsync<T>() where T : class => CallAsync((DailyMaintenanceManagementDbContext db) => db.Set<T>().CountAsync());
        Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { await CountAsync<DailyMaintenance>(), await CountAsync<DailyMaintenancePackage>(),
            await CountAsync<DailyMaintenanceWorkOrder>(), await CountAsync<DailyMaintenanceWorkOrderResult>() });
    }
}
