using System;
using System.IO;
using Pocoran.Player;
using UnityEngine.StandIn;
using Xunit;
using Xunit.Abstractions;
namespace Pocoran.Tests
{
    public class TmpProbe
    {
        readonly ITestOutputHelper output;
        public TmpProbe(ITestOutputHelper o) { output = o; }
        [Fact]
        public void Probe()
        {
            Host.Start(Path.Combine(AppContext.BaseDirectory, "data", "server"), Environment.GetEnvironmentVariable("PROBE_STORAGE"));
            EngineLoop.RunFrames(150); UnityEngine.Debug.unityLogger.logEnabled = true;
            Selririx.Pocoran.Manager.PreloadManagerRoot.Instance.punyuCtrl.punyu.Skeleton.Data.Animations.Add(new Spine.Animation("Loading", 1)); Host.Tap("btnStart");
            EngineLoop.RunFrames(600);
            foreach (var r in Host.Server.Requests) output.WriteLine(r.ToString() + " " + (r.Body ?? "").Substring(0, Math.Min(200, (r.Body ?? "").Length)));
            output.WriteLine(Host.Look());
            var pm = Selririx.Pocoran.Manager.ManekinManager.Instance.profileManekin;
            output.WriteLine("pm " + (pm == null ? "null" : pm.name));
            var sa = pm == null ? null : pm.Manekin;
            output.WriteLine("sa " + (sa == null ? "null" : sa.name) + " sda " + (sa == null || sa.skeletonDataAsset == null ? "null" : "set atl " + (sa.skeletonDataAsset.atlasAssets == null ? "null" : sa.skeletonDataAsset.atlasAssets.Length.ToString() + " " + (sa.skeletonDataAsset.atlasAssets.Length > 0 && sa.skeletonDataAsset.atlasAssets[0] != null))));
            Host.Stop();
        }
    }
}
