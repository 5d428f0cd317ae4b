// Stand-in for ABP's Volo.Abp.Ddd.Domain repositories, Volo.Abp.Uow and Volo.Abp.EntityFrameworkCore
// (not served here): a repository over EF Core, a scoped unit of work over the scoped DbContexts, the
// multi-tenant query filter, creation times and ExtraProperties stored as JSON.
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Volo.Abp.Auditing;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>
    {
        Task<IQueryable<TEntity>> GetQueryableAsync();
        Task<TEntity> GetAsync(TKey id, bool includeDetails = true);
        Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true);
        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false);
        Task<int> CountAsync(Expression<Func<TEntity, bool>> predicate);
        Task<bool> AnyAsync(Expression<Func<TEntity, bool>> predicate);
        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false);
        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false);
        Task DeleteAsync(TKey id, bool autoSave = false);
        Task DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool autoSave = false);
    }
}

namespace Volo.Abp.Domain.Repositories.EntityFrameworkCore
{
    // Children load with their aggregate through the model's AutoInclude, so includeDetails changes nothing.
    public class EfCoreRepository<TDbContext, TEntity, TKey>(TDbContext dbContext, IUnitOfWorkManager unitOfWorkManager)
        : IRepository<TEntity, TKey>, ITransientDependency
        where TDbContext : DbContext
        where TEntity : class, IEntity<TKey>
    {
        protected TDbContext DbContext => ((UnitOfWorkManager)unitOfWorkManager).Track(dbContext);
        protected DbSet<TEntity> DbSet => DbContext.Set<TEntity>();

        public Task<IQueryable<TEntity>> GetQueryableAsync() => Task.FromResult<IQueryable<TEntity>>(DbSet);

        public async Task<TEntity> GetAsync(TKey id, bool includeDetails = true)
        {
            var entity = Expression.Parameter(typeof(TEntity));
            var byId = Expression.Lambda<Func<TEntity, bool>>(Expression.Equal(Expression.Property(entity, "Id"), Expression.Constant(id, typeof(TKey))), entity);
            return await DbSet.FirstOrDefaultAsync(byId) ?? throw new EntityNotFoundException(typeof(TEntity), id);
        }

        public async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true)
            => await DbSet.FirstOrDefaultAsync(predicate) ?? throw new EntityNotFoundException(typeof(TEntity));

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false) => DbSet.Where(predicate).ToListAsync();

        public Task<int> CountAsync(Expression<Func<TEntity, bool>> predicate) => DbSet.CountAsync(predicate);

        public Task<bool> AnyAsync(Expression<Func<TEntity, bool>> predicate) => DbSet.AnyAsync(predicate);

        public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false)
        {
            await DbSet.AddAsync(entity);
            if (autoSave) await DbContext.SaveChangesAsync();
            return entity;
        }

        public async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false)
        {
            if (DbContext.Entry(entity).State == EntityState.Detached) DbSet.Update(entity);
            if (autoSave) await DbContext.SaveChangesAsync();
            return entity;
        }

        /// <summary>
        /// Unlike ABP, which returns quietly when no entity has the id, this throws
        /// EntityNotFoundException through GetAsync.
        /// </summary>
        public async Task DeleteAsync(TKey id, bool autoSave = false)
        {
            DbSet.Remove(await GetAsync(id));
            if (autoSave) await DbContext.SaveChangesAsync();
        }

        public async Task DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool autoSave = false)
        {
            DbSet.RemoveRange(await DbSet.Where(predicate).ToListAsync());
            if (autoSave) await DbContext.SaveChangesAsync();
        }
    }
}

namespace Volo.Abp.EntityFrameworkCore
{
    public abstract class AbpDbContext<TDbContext>(DbContextOptions<TDbContext> options) : DbContext(options)
        where TDbContext : DbContext
    {
        protected Guid? CurrentTenantId => this.GetService<ICurrentTenant>().Id;

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
            => configurationBuilder.Properties<ExtraPropertyDictionary>().HaveConversion<ExtraPropertiesValueConverter, ExtraPropertiesValueComparer>();

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            foreach (var entityType in modelBuilder.Model.GetEntityTypes().ToList())
            {
                var type = entityType.ClrType;
                var builder = modelBuilder.Entity(type);
                if (entityType.FindPrimaryKey()?.Properties is [{ PropertyInfo: not null, Name: "Id" }])
                    builder.Property("Id").ValueGeneratedNever();
                // ABP's tenant filter can be switched off through IDataFilter; this one always
                // applies, and with no current tenant it keeps only rows whose TenantId is null.
                if (typeof(IMultiTenant).IsAssignableFrom(type))
                {
                    var e = Expression.Parameter(type);
                    Expression<Func<Guid?>> current = () => CurrentTenantId;
                    var tenantId = Expression.Call(typeof(EF), nameof(EF.Property), [typeof(Guid?)], e, Expression.Constant(nameof(IMultiTenant.TenantId)));
                    builder.HasQueryFilter(Expression.Lambda(Expression.Equal(tenantId, current.Body), e));
                }
            }
        }

        public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            // Creation times come straight from DateTime.Now, where ABP goes through IClock; a
            // CreationTime that is already set is kept.
            foreach (var entry in ChangeTracker.Entries<IHasCreationTime>().Where(x => x.State == EntityState.Added && x.Entity.CreationTime == default))
                entry.Property(nameof(IHasCreationTime.CreationTime)).CurrentValue = DateTime.Now;
            return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }
    }
}

namespace Volo.Abp.EntityFrameworkCore
{
    public class ExtraPropertiesValueConverter() : ValueConverter<ExtraPropertyDictionary, string>(
        d => ExtraPropertyDictionary.ToJson(d), s => ExtraPropertyDictionary.FromJson(s));

    public class ExtraPropertiesValueComparer() : ValueComparer<ExtraPropertyDictionary>(
        (a, b) => ExtraPropertyDictionary.ToJson(a) == ExtraPropertyDictionary.ToJson(b),
        d => ExtraPropertyDictionary.ToJson(d).GetHashCode(),
        d => ExtraPropertyDictionary.FromJson(ExtraPropertyDictionary.ToJson(d)));
}

namespace Volo.Abp.Linq
{
    public interface IAsyncQueryableExecuter
    {
        Task<List<T>> ToListAsync<T>(IQueryable<T> queryable);
        Task<T?> FirstOrDefaultAsync<T>(IQueryable<T> queryable);
        Task<int> CountAsync<T>(IQueryable<T> queryable);
    }

    public class AsyncQueryableExecuter : IAsyncQueryableExecuter, ISingletonDependency
    {
        public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable) => EntityFrameworkQueryableExtensions.ToListAsync(queryable);
        public Task<T?> FirstOrDefaultAsync<T>(IQueryable<T> queryable) => EntityFrameworkQueryableExtensions.FirstOrDefaultAsync(queryable);
        public Task<int> CountAsync<T>(IQueryable<T> queryable) => EntityFrameworkQueryableExtensions.CountAsync(queryable);
    }
}

namespace Volo.Abp.Uow
{
    public interface IUnitOfWork : IDisposable
    {
        Task SaveChangesAsync(CancellationToken cancellationToken = default);
        Task CompleteAsync(CancellationToken cancellationToken = default);
    }

    public interface IUnitOfWorkManager
    {
        IUnitOfWork? Current { get; }
        IUnitOfWork Begin(bool requiresNew = false, bool isTransactional = false);
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Interface)]
    public class UnitOfWorkAttribute(bool isTransactional = false) : Attribute
    {
        public bool IsTransactional { get; } = isTransactional;
    }

    // One per scope (a request or a background job): every unit of work in it saves the same DbContexts.
    public class UnitOfWorkManager : IUnitOfWorkManager, IScopedDependency
    {
        private readonly List<DbContext> _dbContexts = [];
        private readonly List<IUnitOfWork> _open = [];

        public IUnitOfWork? Current => _open.LastOrDefault();

        /// <summary>
        /// requiresNew and isTransactional are ignored: unlike ABP, no transaction is opened and
        /// every unit of work in the scope saves the same DbContexts.
        /// </summary>
        public IUnitOfWork Begin(bool requiresNew = false, bool isTransactional = false)
        {
            var unitOfWork = new UnitOfWork(this);
            _open.Add(unitOfWork);
            return unitOfWork;
        }

        public TDbContext Track<TDbContext>(TDbContext dbContext) where TDbContext : DbContext
        {
            if (!_dbContexts.Contains(dbContext)) _dbContexts.Add(dbContext);
            return dbContext;
        }

        private async Task SaveChangesAsync(CancellationToken cancellationToken)
        {
            foreach (var dbContext in _dbContexts) await dbContext.SaveChangesAsync(cancellationToken);
        }

        private class UnitOfWork(UnitOfWorkManager manager) : IUnitOfWork
        {
            public Task SaveChangesAsync(CancellationToken cancellationToken = default) => manager.SaveChangesAsync(cancellationToken);
            public Task CompleteAsync(CancellationToken cancellationToken = default) => manager.SaveChangesAsync(cancellationToken);
            /// <summary>
            /// Disposing without completing rolls nothing back, unlike ABP: pending changes stay
            /// tracked, and a later save in the same scope still writes them.
            /// </summary>
            public void Dispose() => manager._open.Remove(this);
        }
    }
}
