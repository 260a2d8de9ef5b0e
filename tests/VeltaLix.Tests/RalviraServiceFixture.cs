using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Ralvira;
using RalviraApi;
using VeltaLix.Models;
using Xunit;

namespace VeltaLix.Tests
{
    /// <summary>
    /// Starts the Ralvira service stand-in on a free loopback port and points the program's shared
    /// controller at it.
    /// </summary>
    public sealed class RalviraServiceFixture : IAsyncLifetime
    {
        public WebApplication App { get; private set; }

        public ServiceState State => App.Services.GetRequiredService<ServiceState>();

        public async Task InitializeAsync()
        {
            App = RalviraApiStub.Create(new[] { "--urls", "http://127.0.0.1:0" });
            await App.StartAsync();
            var settings = RalviraConnect.RalviraController.ApiSettings;
            settings.Environment = RalviraEnvironment.Custom;
            settings.BaseApiServiceUrl = App.Urls.First() + "/api/Rest";
        }

        public Task DisposeAsync() => App.StopAsync();
    }
}
