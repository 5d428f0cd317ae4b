using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Jalrinix.DailyMaintenanceManagement;

public class ModuleStartTests : DailyMaintenanceTestBase
{
    [Fact]
    public void Modules_start_and_the_object_mapping_configuration_is_valid()
    {
        ServiceProvider.GetRequiredService<IMapper>().ConfigurationProvider.AssertConfigurationIsValid();
    }
}
