// Stand-in for ABP's Volo.Abp.AspNetCore.Mvc auto API controllers (not served here): application
// services as api/app/... endpoints with ABP's error shape, and a sign-in from X-User-* headers.
using System.ComponentModel;
using System.Reflection;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Security.Claims;
using Volo.Abp.Uow;

namespace Volo.Abp.AspNetCore.Mvc;

public class HeaderAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string SchemeName = "Headers";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        if (!Guid.TryParse(Request.Headers["X-User-Id"].ToString(), out var userId)) return Task.FromResult(AuthenticateResult.NoResult());
        var identity = new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, userId.ToString())], SchemeName);
        if (Request.Headers["X-User-Name"].ToString() is { Length: > 0 } userName) identity.AddClaim(new Claim(ClaimTypes.Name, userName));
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName)));
    }
}

public class AbpAspNetCoreMvcModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddRouting();
        context.Services.AddAuthorization();
        context.Services.AddAuthentication(HeaderAuthenticationHandler.SchemeName)
            .AddScheme<AuthenticationSchemeOptions, HeaderAuthenticationHandler>(HeaderAuthenticationHandler.SchemeName, null);
    }
}

public static class AbpAppServiceEndpoints
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static void UseAbpAppServices(this WebApplication app)
    {
        app.UseAuthentication();
        app.Use(async (context, next) =>
        {
            // Only a Guid in the __tenant header switches the tenant here. ABP also accepts a
            // tenant name, and also reads the query string, route and cookie.
            using var tenant = Guid.TryParse(context.Request.Headers["__tenant"].ToString(), out var tenantId)
                ? context.RequestServices.GetRequiredService<ICurrentTenant>().Change(tenantId) : null;
            using var principal = context.RequestServices.GetRequiredService<ICurrentPrincipalAccessor>().Change(context.User);
            await next(context);
        });

        var logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(AbpAppServiceEndpoints).FullName!);
        foreach (var type in app.Services.GetRequiredService<IModuleContainer>().Modules.Select(m => m.Type.Assembly).Distinct().SelectMany(a => a.GetTypes())
                     .Where(t => t is { IsClass: true, IsAbstract: false, ContainsGenericParameters: false } && typeof(IApplicationService).IsAssignableFrom(t)
                                 && !RemoteServiceAttribute.IsExplicitlyDisabledFor(t)))
        {
            var service = Kebab(Regex.Replace(type.Name, "AppService$", ""));
            var routes = new HashSet<string>();
            foreach (var contract in type.GetInterfaces().Where(i => i != typeof(IApplicationService) && typeof(IApplicationService).IsAssignableFrom(i)))
            {
                var map = type.GetInterfaceMap(contract);
                for (var n = 0; n < map.InterfaceMethods.Length; n++)
                {
                    var (method, target) = (map.InterfaceMethods[n], map.TargetMethods[n]);
                    if (method.IsSpecialName || method.IsStatic) continue;
                    var name = Regex.Replace(method.Name, "Async$", "");
                    // Only these four prefixes pick the HTTP verb here. ABP also maps prefixes
                    // such as Add, Insert, Post, Put, Patch and Remove, but here such methods fall
                    // to POST and keep the prefix in the route.
                    var verb = new[] { "Get", "Create", "Update", "Delete" }.FirstOrDefault(v => name.StartsWith(v, StringComparison.Ordinal));
                    var action = verb == null ? name : name[verb.Length..];
                    if (verb == "Get" && action == "List") action = "";
                    var hasId = method.GetParameters().Any(p => p.Name == "id");
                    var pattern = $"api/app/{service}" + (hasId ? "/{id}" : "") + (action.Length > 0 ? "/" + Kebab(action) : "");
                    var httpMethod = verb switch { "Get" => "GET", "Update" => "PUT", "Delete" => "DELETE", _ => "POST" };
                    if (!routes.Add(httpMethod + " " + pattern)) continue;
                    // [Authorize] only demands sign-in here, and the policy or roles it names are
                    // never checked. ABP evaluates them.
                    var authorize = type.IsDefined(typeof(AuthorizeAttribute), true) || target.IsDefined(typeof(AuthorizeAttribute), true);
                    app.MapMethods(pattern, [httpMethod], context => InvokeAsync(context, type, method, authorize, httpMethod, logger));
                }
            }
        }
    }

    private static async Task InvokeAsync(HttpContext context, Type type, MethodInfo method, bool authorize, string httpMethod, ILogger logger)
    {
        var authenticated = context.User.Identity?.IsAuthenticated == true;
        if (authorize && !authenticated)
        {
            await WriteErrorAsync(context, 401, "The current user is not signed in.");
            return;
        }
        object?[] args;
        try { args = await BindAsync(context, method, httpMethod is "POST" or "PUT"); }
        catch (Exception ex) when (ex is FormatException or JsonException or ArgumentException)
        {
            await WriteErrorAsync(context, 400, "The request is not valid: " + ex.Message);
            return;
        }
        try
        {
            var instance = context.RequestServices.GetRequiredService(type);
            using var unitOfWork = context.RequestServices.GetRequiredService<IUnitOfWorkManager>().Begin();
            var result = method.Invoke(instance, args);
            if (result is Task task)
            {
                await task;
                result = method.ReturnType.IsGenericType ? method.ReturnType.GetProperty("Result")!.GetValue(task) : null;
            }
            await unitOfWork.CompleteAsync(context.RequestAborted);
            if (result == null) context.Response.StatusCode = 204;
            else await context.Response.WriteAsJsonAsync(result, result.GetType(), Json);
        }
        catch (Exception ex)
        {
            if (ex is TargetInvocationException { InnerException: { } inner }) ex = inner;
            // Exceptions not listed here become a generic 500. That includes ABP validation
            // errors, which ABP answers with 400.
            var (status, message) = ex switch
            {
                BusinessException => (403, ex.Message),
                EntityNotFoundException => (404, ex.Message),
                AbpAuthorizationException => (authenticated ? 403 : 401, ex.Message),
                _ => (500, "An internal error occurred.")
            };
            if (status == 500) logger.LogError(ex, "{Method} {Path} failed.", context.Request.Method, context.Request.Path);
            await WriteErrorAsync(context, status, message);
        }
    }

    private static async Task<object?[]> BindAsync(HttpContext context, MethodInfo method, bool hasBody)
    {
        var query = context.Request.Query;
        var args = new List<object?>();
        foreach (var (name, type) in method.GetParameters().Select(p => (p.Name!, p.ParameterType)))
        {
            if (name == "id") args.Add(Convert(context.Request.RouteValues["id"]?.ToString(), type));
            else if (IsSimple(type)) args.Add(Convert(query[name].FirstOrDefault(), type));
            else if (hasBody)
            {
                hasBody = false;
                var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                args.Add(string.IsNullOrWhiteSpace(body) ? null : JsonSerializer.Deserialize(body, type, Json));
            }
            else
            {
                var input = Activator.CreateInstance(type);
                foreach (var property in type.GetProperties().Where(p => p.SetMethod?.IsPublic == true && query[p.Name].ToString().Length > 0))
                {
                    var (propertyType, values) = (property.PropertyType, query[property.Name]);
                    if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(List<>) && propertyType.GetGenericArguments()[0] is var itemType && IsSimple(itemType))
                    {
                        var list = (System.Collections.IList)Activator.CreateInstance(propertyType)!;
                        foreach (var value in values) list.Add(Convert(value, itemType));
                        property.SetValue(input, list);
                    }
                    else if (IsSimple(propertyType)) property.SetValue(input, Convert(values.FirstOrDefault(), propertyType));
                }
                args.Add(input);
            }
        }
        return args.ToArray();
    }

    private static bool IsSimple(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid) || type == typeof(decimal)
               || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan);
    }

    private static object? Convert(string? value, Type type)
    {
        var underlying = Nullable.GetUnderlyingType(type) ?? type;
        if (value == null || (value.Length == 0 && underlying != typeof(string)))
            return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
        return TypeDescriptor.GetConverter(underlying).ConvertFromInvariantString(value);
    }

    private static string Kebab(string name) => Regex.Replace(name, "(?<=[a-z0-9])([A-Z])|(?<=[A-Z])([A-Z][a-z])", "-$1$2").ToLowerInvariant();

    private static Task WriteErrorAsync(HttpContext context, int status, string message)
    {
        context.Response.StatusCode = status;
        // The body carries only error.message. ABP's error object also has code, details, data and
        // validationErrors.
        return context.Response.WriteAsJsonAsync(new { error = new { message } }, Json);
    }
}
