// Stand-in for ABP's Volo.Abp.Ddd.Domain, Volo.Abp.Data, Volo.Abp.MultiTenancy and Volo.Abp.Auditing
// contracts (those packages are not served here): only the members this project calls.
using System.Text.Json;
using Volo.Abp.Data;

namespace Volo.Abp.Data
{
    public interface IHasExtraProperties
    {
        ExtraPropertyDictionary ExtraProperties { get; }
    }

    public class ExtraPropertyDictionary : Dictionary<string, object?>
    {
        public static string ToJson(ExtraPropertyDictionary? values) => JsonSerializer.Serialize(values ?? new ExtraPropertyDictionary(), (JsonSerializerOptions?)null);

        public static ExtraPropertyDictionary FromJson(string? json)
        {
            var result = new ExtraPropertyDictionary();
            if (string.IsNullOrWhiteSpace(json)) return result;
            foreach (var (key, e) in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json)!)
            {
                result[key] = e.ValueKind switch
                {
                    JsonValueKind.String => e.GetString(),
                    JsonValueKind.Number => e.TryGetInt64(out var l) ? l : e.GetDouble(),
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    JsonValueKind.Null => null,
                    _ => e.GetRawText()
                };
            }
            return result;
        }
    }

    public static class HasExtraPropertiesExtensions
    {
        public static TSource SetProperty<TSource>(this TSource source, string name, object? value) where TSource : IHasExtraProperties
        {
            source.ExtraProperties[name] = value;
            return source;
        }

        public static T? GetProperty<T>(this IHasExtraProperties source, string name)
        {
            if (!source.ExtraProperties.TryGetValue(name, out var value) || value == null) return default;
            if (value is T typed) return typed;
            if (value is JsonElement element) return element.Deserialize<T>();
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }
    }
}

namespace Volo.Abp.MultiTenancy
{
    public interface IMultiTenant
    {
        Guid? TenantId { get; }
    }
}

namespace Volo.Abp.Auditing
{
    public interface IHasCreationTime
    {
        DateTime CreationTime { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
    public class DisableAuditingAttribute : Attribute { }
}

namespace Volo.Abp.Domain.Entities
{
    using Volo.Abp.Auditing;

    public interface IEntity<TKey>
    {
        TKey Id { get; }
    }

    public abstract class Entity
    {
    }

    public abstract class Entity<TKey> : Entity, IEntity<TKey>
    {
        public virtual TKey Id { get; protected set; } = default!;

        protected Entity() { }
        protected Entity(TKey id) => Id = id;
    }

    /// <summary>
    /// ABP's AggregateRoot also carries a ConcurrencyStamp; this one has none, so EF Core makes no
    /// optimistic concurrency check on it.
    /// </summary>
    public abstract class AggregateRoot<TKey> : Entity<TKey>, IHasExtraProperties
    {
        public virtual ExtraPropertyDictionary ExtraProperties { get; protected set; } = new();

        protected AggregateRoot() { }
        protected AggregateRoot(TKey id) : base(id) { }
    }

    /// <summary>
    /// ABP's version also carries a CreatorId; this one records only CreationTime.
    /// </summary>
    public abstract class CreationAuditedAggregateRoot<TKey> : AggregateRoot<TKey>, IHasCreationTime
    {
        public virtual DateTime CreationTime { get; protected set; }

        protected CreationAuditedAggregateRoot() { }
        protected CreationAuditedAggregateRoot(TKey id) : base(id) { }
    }

    public class EntityNotFoundException(Type entityType, object? id = null)
        : AbpException(id == null ? $"There is no such an entity given condition. Entity type: {entityType.FullName}" : $"There is no such an entity. Entity type: {entityType.FullName}, id: {id}")
    {
    }
}
