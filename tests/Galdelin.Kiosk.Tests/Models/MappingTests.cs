using AutoMapper;
using AutoMapper.Internal;
using Galdelin.Kiosk.App;

namespace Galdelin.Kiosk.Tests.Models;

public class MappingTests
{
    [Fact]
    public void Data_mapper_profiles_the_program_loads_pass_the_configuration_check()
    {
        WebApplication app = Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()));
        IGlobalConfiguration configuration = app.Services.GetRequiredService<IMapper>().ConfigurationProvider.Internal();

        var profiles = typeof(Program).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(Profile)) && t.Namespace == "Galdelin.Kiosk.Data.Mapper.Profiles")
            .ToList();
        Assert.NotEmpty(profiles);
        var assertProfile = typeof(IGlobalConfiguration).GetMethods()
            .Single(m => m.Name == nameof(IGlobalConfiguration.AssertConfigurationIsValid) && m.IsGenericMethod);
        foreach (Type profile in profiles)
            assertProfile.MakeGenericMethod(profile).Invoke(configuration, null);
    }
}
