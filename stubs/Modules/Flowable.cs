// Stand-in for the client of the Flowable workflow server, which is not rebuilt here: process
// instances are held in memory with their business key, business type, code and tasks.
using System.Collections.Concurrent;
using Jalrinix.AbpFlowable.HistoricProcessInstances.Dtos;
using Jalrinix.AbpFlowable.ProcessInstances.Dtos;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.AbpFlowable
{
    public class FlowableResultDto<T>
    {
        public T Data { get; set; } = default!;
    }

    public class ProcessTaskDto
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string? Assignee { get; set; }
    }

    public class ProcessInstanceDto
    {
        public Guid Id { get; set; }
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        public string BusinessKey { get; set; } = "";
        public string BusinessType { get; set; } = "";
        public List<ProcessTaskDto> Tasks { get; set; } = [];
    }

    public class ProcessInstanceStore : ISingletonDependency
    {
        private readonly ConcurrentDictionary<Guid, ProcessInstanceDto> _instances = new();
        private int _sequence;

        public IEnumerable<ProcessInstanceDto> Instances => _instances.Values;

        public ProcessInstanceDto Start(string businessKey, string businessType, string name, string assignee)
        {
            var instance = new ProcessInstanceDto
            {
                Id = Guid.NewGuid(), Code = $"P{Interlocked.Increment(ref _sequence):D6}", Name = name, BusinessKey = businessKey, BusinessType = businessType,
                Tasks = [new ProcessTaskDto { Id = Guid.NewGuid().ToString(), Name = name, Assignee = assignee }]
            };
            return _instances[instance.Id] = instance;
        }
    }
}

namespace Jalrinix.AbpFlowable.ProcessInstances.Dtos
{
    public class GetAuditingProcessInstanceListDto
    {
        public string BusinessType { get; set; } = "";
        public Guid UserId { get; set; }
    }
}

namespace Jalrinix.AbpFlowable.ProcessInstances
{
    public interface IProcessInstanceAppService
    {
        Task<FlowableResultDto<List<ProcessTaskDto>>> GetProcessTaskList(string businessId);
        Task<List<Guid>> GetAuditingBusinessIdListAsync(GetAuditingProcessInstanceListDto input);
    }

    public class ProcessInstanceAppService(ProcessInstanceStore store) : IProcessInstanceAppService, ITransientDependency
    {
        public Task<FlowableResultDto<List<ProcessTaskDto>>> GetProcessTaskList(string businessId)
            => Task.FromResult(new FlowableResultDto<List<ProcessTaskDto>> { Data = store.Instances.Where(x => x.BusinessKey == businessId).SelectMany(x => x.Tasks).ToList() });

        public Task<List<Guid>> GetAuditingBusinessIdListAsync(GetAuditingProcessInstanceListDto input)
            => Task.FromResult(store.Instances
                .Where(x => x.BusinessType == input.BusinessType && x.Tasks.Any(t => t.Assignee == input.UserId.ToString()) && Guid.TryParse(x.BusinessKey, out _))
                .Select(x => Guid.Parse(x.BusinessKey)).ToList());
    }
}

namespace Jalrinix.AbpFlowable.HistoricProcessInstances.Dtos
{
    public class GetHistoricProcessInstanceRequestDto
    {
        public string? ProcessInstanceId { get; set; }
        public bool IncludeTaskLocalVariables { get; set; }
        public bool OnlyRuntimeTasks { get; set; }
        public int Start { get; set; }
        public int Size { get; set; }
    }
}

namespace Jalrinix.AbpFlowable.HistoricProcessInstances
{
    public interface IHistoricProcessInstanceAppService
    {
        Task<FlowableResultDto<List<ProcessInstanceDto>>> GetListAsync(GetHistoricProcessInstanceRequestDto input);
    }

    public class HistoricProcessInstanceAppService(ProcessInstanceStore store) : IHistoricProcessInstanceAppService, ITransientDependency
    {
        public Task<FlowableResultDto<List<ProcessInstanceDto>>> GetListAsync(GetHistoricProcessInstanceRequestDto input)
            => Task.FromResult(new FlowableResultDto<List<ProcessInstanceDto>>
            {
                Data = store.Instances.Where(x => input.ProcessInstanceId == null || x.Id.ToString() == input.ProcessInstanceId).Skip(input.Start).Take(input.Size).ToList()
            });
    }
}
