/*
 * Starts the web host. It uses Autofac as the container and registers the module tree rooted at
 * the host module. It initializes that tree against the built provider before exposing application
 * services and serving.
 */
using Jalrinix.DailyMaintenanceManagement;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Autofac;

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseServiceProviderFactory(new AbpAutofacServiceProviderFactory());
await builder.Services.AddApplicationAsync<DailyMaintenanceManagementHostModule>();
var app = builder.Build();
await app.Services.GetRequiredService<IAbpApplicationWithExternalServiceProvider>().InitializeAsync(app.Services);
app.UseAbpAppServices();
await app.RunAsync();
