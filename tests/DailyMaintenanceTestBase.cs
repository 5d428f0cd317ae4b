/*
 * Starts the daily-maintenance application and EF Core modules for tests on a private in-memory
 * SQLite database, then runs every service call in its own scope, tenant, user and unit of work,
 * as a request would. Each test class instance gets a new database name, so tests never share
 * rows. The constructor must register the modules, build the Autofac provider and only then
 * initialize the application, and Dispose undoes this in reverse. DrawUpPlanAsync and
 * WaitUntilDrawnUpAsync build on CallAsync, because a draw-up finishes in a background job, not in
 * the request that starts it.
 */
using System.Security.Claims;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenances.Dtos;
using Jalrinix.DailyMaintenanceManagement.DailyMaintenanceWorkOrders;
using Jalrinix.DailyMaintenanceManagement.EntityFrameworkCore;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Autofac;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Security.Claims;
using Volo.Abp.Uow;
using Xunit;

namespace Jalrinix.DailyMaintenanceManagement;

/// <summary>
/// Depending on the application and EF Core modules is what registers the services and the
/// DbContext that CallAsync resolves.
/// </summary>
[DependsOn(typeof(DailyMaintenanceManagementApplicationModule), typeof(DailyMaintenanceManagementEntityFrameworkCoreModule))]
public class DailyMaintenanceManagementTestModule : AbpModule
{
}

// Records the statistic that the sample service enqueues.
public class StatisticJobRecorder : AsyncBackgroundJob<DailyMaintenanceWorkOrderUpdateStatisticArgs>, ISingletonDependency
{
    /// <summary>
    /// TrySetResult keeps only the first arguments that run, so a later statistic job never
    /// replaces or faults the one a test awaits.
    /// </summary>
    public TaskCompletionSource<DailyMaintenanceWorkOrderUpdateStatisticArgs> Received { get; } = new();

    public override Task ExecuteAsync(DailyMaintenanceWorkOrderUpdateStatisticArgs args) => Task.FromResult(Received.TrySetResult(args));
}

// Starts the modules as the host does, on an in-memory SQLite database; each call runs like a request.
public abstract class DailyMaintenanceTestBase : IDisposable
{
    /// <summary>
    /// These ids are fixed for every run. ItemIds is made once per run, being static, so every test
    /// in the run shares the same two items.
    /// </summary>
    protected static readonly Guid TenantId = Guid.Parse("3a0f9000-0000-0000-0000-000000000001");
    protected static readonly Guid UserId = Guid.Parse("3a0f8000-0000-0000-0000-000000000001");
    protected static readonly Guid UnitId = Guid.Parse("3a0f0000-0000-0000-0000-000000000002");
    protected static readonly Guid[] DeviceIds = [Guid.Parse("3a0f1000-0000-0000-0000-000000000001"), Guid.Parse("3a0f1000-0000-0000-0000-000000000002")];
    protected static readonly Guid[] ItemIds = [Guid.NewGuid(), Guid.NewGuid()];

    /// <summary>
    /// Held open for the whole test: a shared-cache in-memory SQLite database exists only while a
    /// connection to it is open, so without this the data would vanish between calls.
    /// </summary>
    private readonly SqliteConnection _connection;
    private readonly IAbpApplicationWithExternalServiceProvider _application;
    protected IServiceProvider ServiceProvider { get; }

    protected DailyMaintenanceTestBase()
    {
        // The random name keeps each test's database apart, and Cache=Shared lets the module's own
        // connections reach the same data.
        var connectionString = $"Data Source=test{Guid.NewGuid():N};Mode=Memory;Cache=Shared";
        _connection = new SqliteConnection(connectionString);
        _connection.Open();
        var services = new ServiceCollection();
        services.ReplaceConfiguration(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:Default"] = connectionString,
            ["Abp:Telemetry:IsEnabled"] = "false"
        }).Build());
        // AddApplication adds the modules' services to the collection, so it must come before the
        // provider is built. Initialize then runs the modules' start-up on the built provider.
        _application = services.AddApplication<DailyMaintenanceManagementTestModule>();
        ServiceProvider = AbpAutofacServiceProviderFactory.Build(services);
        _application.Initialize(ServiceProvider);
    }

    /// <summary>
    /// Each call gets a fresh scope, so scoped services such as the DbContext are never reused
    /// between calls.
    /// </summary>
    protected async Task<T> CallAsync<TService, T>(Func<TService, Task<T>> action, Guid? userId = null) where TService : notnull
    {
        using var scope = ServiceProvider.CreateScope();
        using var tenant = scope.ServiceProvider.GetRequiredService<ICurrentTenant>().Change(TenantId);
        // Passing Guid.Empty builds an identity with no authentication type, which makes the user
        // unauthenticated. This is how tests provoke authorization failures; any other id, or
        // none, gives a signed-in user.
        using var principal = scope.ServiceProvider.GetRequiredService<ICurrentPrincipalAccessor>().Change(new ClaimsPrincipal(new ClaimsIdentity(
            [new Claim(ClaimTypes.NameIdentifier, (userId ?? UserId).ToString()), new Claim(ClaimTypes.Name, "alice")], userId == Guid.Empty ? null : "Test")));
        using var unitOfWork = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>().Begin();
        var result = await action(scope.ServiceProvider.GetRequiredService<TService>());
        // Reached only if the action returns. When it throws, the unit of work is disposed without
        // completing, so nothing from a refused call is saved.
        await unitOfWork.CompleteAsync();
        return result;
    }

    /// <summary>
    /// Wraps a call with no result as one returning true, so both overloads share the same scope
    /// and unit-of-work handling.
    /// </summary>
    protected Task CallAsync<TService>(Func<TService, Task> action, Guid? userId = null) where TService : notnull
        => CallAsync<TService, bool>(async service => { await action(service); return true; }, userId);

    // Draws up a plan of the two devices with two items each, and waits for the draw-up job to give them their SOPs.
    protected async Task<DailyMaintenanceDto> DrawUpPlanAsync(string name = "Line A daily", DailyMaintenanceCronType cronType = DailyMaintenanceCronType.None)
    {
        await CallAsync<IDailyMaintenanceAppService>(s => s.DrawUpAsync(new DailyMaintenanceDrawUpInput
        {
            Name = name, CronType = cronType, OrganizationUnitId = UnitId,
            Models = [new() { DeviceModelId = Guid.NewGuid(), DeviceModelName = "M1", DeviceIds = [.. DeviceIds], CompanyListDataItemIds = [.. ItemIds] }]
        }));
        // Single finds the new plan by its name, so a test that draws up more than one plan must
        // give names that do not match each other's filter.
        var plan = (await CallAsync<IDailyMaintenanceAppService, Volo.Abp.Application.Dtos.PagedResultDto<DailyMaintenanceDto>>(s => s.GetListAsync(new() { Filter = name }))).Items.Single();
        return await WaitUntilDrawnUpAsync(plan.Id);
    }

    protected async Task<DailyMaintenanceDto> WaitUntilDrawnUpAsync(Guid planId)
    {
        // The delay runs only after a failed check, so the first check is immediate; 100 checks
        // 200 ms apart give the job about 20 seconds.
        for (var i = 0; i < 100; i++, await Task.Delay(200))
        {
            var plan = await CallAsync<IDailyMaintenanceAppService, DailyMaintenanceDto>(s => s.GetAsync(planId));
            if (plan.State == DailyMaintenanceState.DrawnUp) return plan;
        }
        throw new TimeoutException("The draw-up job did not finish.");
    }

    /// <summary>
    /// Compares the whole message, not just the exception type.
    /// </summary>
    protected static async Task AssertRefusedAsync(Func<Task> call, string message)
        => Assert.Equal(message, (await Assert.ThrowsAsync<UserFriendlyException>(call)).Message);

    public void Dispose()
    {
        // Shutdown runs the modules' shutdown hooks before disposal. The connection is closed
        // last, which drops the in-memory database.
        _application.Shutdown();
        _application.Dispose();
        _connection.Dispose();
    }
}
