/*
 * Declares a sample application service with two reads returning a SampleDto, a delete-all call
 * and a statistics call that takes a begin time.
 */
using Volo.Abp.Application.Services;

namespace Jalrinix.DailyMaintenanceManagement.Samples;

public interface ISampleAppService : IApplicationService
{
    Task<SampleDto> GetAsync();
    Task<SampleDto> GetAuthorizedAsync();
    Task DeleteAllAsync();
    Task StatisticAsync(DateTime begin);
}

public class SampleDto
{
    public int Value { get; set; }
}
