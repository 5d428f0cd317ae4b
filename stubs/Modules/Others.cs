// Stand-ins for the maker's organization-unit, coding, code-generator and date utility modules,
// which are not available here. Units come from Data/units.json; code sequences are held in memory.
using System.Collections.Concurrent;
using System.Text.Json;
using DataPipeline.Application.Contracts.OrgaizationUnits;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;

namespace DataPipeline.Application.Contracts.OrgaizationUnits
{
    public class HdOrganizationUnitDto
    {
        public Guid Id { get; set; }
        public Guid? ParentId { get; set; }
    }

    public interface IHdOrganizationUnitLookupAppService
    {
        Task<ListResultDto<HdOrganizationUnitDto>> GetListAllAsync(Guid organizationUnitId);
    }

    // Gives every unit below the given one.
    public class HdOrganizationUnitLookupAppService : IHdOrganizationUnitLookupAppService, ISingletonDependency
    {
        private readonly List<HdOrganizationUnitDto> _units = JsonSerializer.Deserialize<List<HdOrganizationUnitDto>>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "units.json")), JsonSerializerOptions.Web)!;

        public Task<ListResultDto<HdOrganizationUnitDto>> GetListAllAsync(Guid organizationUnitId)
        {
            var result = new List<HdOrganizationUnitDto>();
            var parents = new Queue<Guid>([organizationUnitId]);
            while (parents.TryDequeue(out var parentId))
            {
                foreach (var child in _units.Where(x => x.ParentId == parentId))
                {
                    result.Add(child);
                    parents.Enqueue(child.Id);
                }
            }
            return Task.FromResult(new ListResultDto<HdOrganizationUnitDto>(result));
        }
    }
}

namespace Jalrinix.Coder.Coding.Dtos
{
    public class GetCodeRequestDto
    {
        public string BusinessName { get; set; } = "";
        public List<string> Parameters { get; set; } = [];
    }
}

namespace Jalrinix.Coder.Coding
{
    using Jalrinix.Coder.Coding.Dtos;

    public interface ICodeGeneratorAppService
    {
        Task<string> GetNextCodeAsync(GetCodeRequestDto input);
    }

    // Each BusinessName is its own sequence: its last name part, the day and a running number (restarting with the process).
    public class CodeGeneratorAppService : ICodeGeneratorAppService, ISingletonDependency
    {
        private readonly ConcurrentDictionary<string, int> _sequences = new();

        public Task<string> GetNextCodeAsync(GetCodeRequestDto input)
        {
            var next = _sequences.AddOrUpdate(input.BusinessName, 1, (_, current) => current + 1);
            return Task.FromResult($"{input.BusinessName.Split('.')[^1]}-{DateTime.Now:yyyyMMdd}-{next:D4}");
        }
    }
}

namespace Jalrinix.DeviceManagement.CodeGenerator
{
    public interface IDailyMaintenanceCodeGenerator
    {
        Task<string> CreateDailyMaintenanceCodeAsync();
        Task<string> CreateDailyMaintenanceWorkOrderCodeAsync();
    }
}

namespace Jalrinix.Utility.Date
{
    public static class DateTimeExtensions
    {
        public static DateTime Begin(this DateTime value) => value.Date;
    }
}
