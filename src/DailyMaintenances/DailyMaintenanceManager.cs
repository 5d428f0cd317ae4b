/*
 * Saves a plan's current content as a JSON snapshot under its version and reads a given version
 * back. The live plan is returned when its version matches, and the snapshot is used otherwise.
 * The JSON options let the serializer reach non-public constructors and private setters, so a
 * snapshot rebuilds full DailyMaintenance objects.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances;

public class DailyMaintenanceManager(
    IDailyMaintenanceRepository dailyMaintenanceRepository,
    IDailyMaintenanceSnapshotRepository dailyMaintenanceSnapshotRepository,
    IGuidGenerator guidGenerator) : IDailyMaintenanceManager, ITransientDependency
{
    // 实体的属性为私有 set、构造函数为 protected，快照读写时也包括它们
    private static readonly JsonSerializerOptions SnapshotJsonOptions = new()
    {
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { IncludeNonPublicSetters } }
    };

    public async Task CreateSnapshotAsync(DailyMaintenance dailyMaintenance)
    {
        // The version is read when this runs and is null if the plan has none yet.
        await dailyMaintenanceSnapshotRepository.InsertAsync(new DailyMaintenanceSnapshot(guidGenerator.Create(), dailyMaintenance.Id, dailyMaintenance.Version,
            JsonSerializer.Serialize(dailyMaintenance, SnapshotJsonOptions), dailyMaintenance.TenantId)).ConfigureAwait(false);
    }

    public async Task CreateSnapshotAsync(Guid dailyMaintenanceId)
    {
        await CreateSnapshotAsync(await dailyMaintenanceRepository.GetAsync(dailyMaintenanceId).ConfigureAwait(false)).ConfigureAwait(false);
    }

    public async Task<DailyMaintenance?> GetByVersionAsync(Guid dailyMaintenanceId, string version)
    {
        // A missing plan makes GetAsync fail before any snapshot is looked up.
        var dailyMaintenance = await dailyMaintenanceRepository.GetAsync(dailyMaintenanceId).ConfigureAwait(false);
        if (dailyMaintenance.Version == version)
        {
            return dailyMaintenance;
        }

        // Several snapshots can share a version; the first one the query returns is used, with no
        // order applied, and null is returned when none exists.
        var snapshot = (await dailyMaintenanceSnapshotRepository.GetListAsync(x => x.DailyMaintenanceId == dailyMaintenanceId && x.Version == version).ConfigureAwait(false))
            .FirstOrDefault();
        return snapshot == null ? null : JsonSerializer.Deserialize<DailyMaintenance>(snapshot.Content, SnapshotJsonOptions);
    }

    private static void IncludeNonPublicSetters(JsonTypeInfo typeInfo)
    {
        if (typeInfo.Kind != JsonTypeInfoKind.Object)
        {
            return;
        }

        // Only a parameterless constructor is used; types without one keep the serializer's
        // default creation.
        if (typeInfo.Type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) is { } constructor)
        {
            typeInfo.CreateObject = () => constructor.Invoke(null);
        }

        foreach (var property in typeInfo.Properties)
        {
            // Adds a setter only where the default resolver has none and the property has a
            // private setter; getter-only properties stay unset.
            if (property.Set == null && property.AttributeProvider is PropertyInfo { } propertyInfo && propertyInfo.GetSetMethod(true) is { } setter)
            {
                property.Set = (obj, value) => setter.Invoke(obj, [value]);
            }
        }
    }
}
