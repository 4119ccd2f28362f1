using System;
using System.IO;
using System.Linq;
using Pocoran.Player;
using UnityEngine.StandIn;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pocoran.Tests
{
    public class StartTests : IDisposable
    {
        readonly string server = Path.Combine(Path.GetTempPath(), "pocoran-server-" + Guid.NewGuid().ToString("N"));
        static readonly string shipped = Path.Combine(AppContext.BaseDirectory, "data", "server");
        readonly ITestOutputHelper output;

        public StartTests(ITestOutputHelper output)
        {
            this.output = output;
            Directory.CreateDirectory(server);
        }

        public void Dispose()
        {
            Host.Stop();
            Directory.Delete(server, true);
        }

        [Fact]
        public void FirstBootReachesTheTitleWithItsVersion()
        {
            Host.Start(shipped, null);
            EngineLoop.RunFrames(150);
            string screen = Host.Look();
            foreach (var r in Host.Server.Requests) output.WriteLine(r.ToString());
            output.WriteLine(screen);
            Assert.Equal("Title", Host.ActiveScene);
            Assert.Contains("applicationVerText \"Ver ", screen);
            Assert.DoesNotContain("message", screen);
        }

        [Fact]
        public void ServerErrorShowsTheErrorPopupOnTheTitle()
        {
            string now = Path.Combine(server, "GET", "api", "application");
            Directory.CreateDirectory(now);
            File.WriteAllText(Path.Combine(now, "now.json"), "{}");
            File.WriteAllText(Path.Combine(now, "now.json.status"), "500");
            Host.Start(server, null);
            EngineLoop.RunFrames(600);
            string screen = Host.Look();
            output.WriteLine(screen);
            Assert.Equal("Title", Host.ActiveScene);
            Assert.Contains("message \"通信エラーが発生しました", screen);
            Assert.Contains("OK [tap]", screen);
        }
    }
}
