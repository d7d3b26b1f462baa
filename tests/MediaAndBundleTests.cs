/*
 * These tests cover the background video, asset bundles and TestRotate. The video must show the
 * wall one frame after it appears and restart from 40000 ms when it ends. Bundles are stand-alone
 * files written into streamingAssetsPath with text manifests that list their dependencies. They
 * must load along their dependency chain and unload only when their reference count drops to zero.
 */
using System.IO;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class MediaAndBundleTests
{
    [Fact]
    public void VideoShowsTheWallThenLoopsFrom40000()
    {
        using (Table table = new Table())
        {
            Host.LoadScene(1);
            MediaPlayer media = Table.Find<MediaPlayer>("BgVideo");
            // A 45000 ms length puts the end within reach of the 40000 ms loop point.
            media.durationMs = 45000;
            bool finished = false;
            media.Events.AddListener((p, e, error) => finished |= e == MediaPlayerEvent.EventType.FinishedPlaying);
            Host.Frame(0.1f);
            Assert.True(table.RunUntil(() => media.gameObject.activeSelf));
            Assert.False(CameraDeviceMgr.instance.BgWall.activeSelf);
            // The wall comes on one frame after the video shows.
            Host.Frame(0.1f);
            Assert.True(CameraDeviceMgr.instance.BgWall.activeSelf);
            Assert.True(table.RunUntil(() => finished, 0.5f));
            // Once playback finishes, the position is back at the 40000 ms loop point.
            Assert.Equal(40000f, media.Control.GetCurrentTimeMs());
        }
    }

    static void Bundle(string name, string asset, params string[] deps)
    {
        string dir = Application.streamingAssetsPath + "/";
        File.WriteAllText(dir + name, "UnityFS");
        // Each manifest names its one prefab under Assets/Res and lists its dependencies by
        // absolute build path. Only the final name part of each path matches a bundle file here.
        File.WriteAllText(dir + name + ".manifest", "ManifestFileVersion: 0\nAssets:\n- Assets/Res/" + asset + ".prefab\nDependencies:\n"
            + string.Concat(System.Array.ConvertAll(deps, d => "- C:/build/StreamingAssets/" + d + "\n")));
    }

    [Fact]
    public void BundlesLoadTheirDependenciesAndCountReferences()
    {
        using (Table table = new Table())
        {
            Directory.CreateDirectory(Application.streamingAssetsPath);
            // A root file named StreamingAssets sits beside the bundles.
            File.WriteAllText(Application.streamingAssetsPath + "/StreamingAssets", "UnityFS");
            Bundle("room", "Room", "common");
            Bundle("common", "Wood", "shaders");
            Bundle("shaders", "Glass");
            AssetBundleMgr mgr = AssetBundleMgr.me;
            // Loading room pulls in common and, through it, shaders, so assets from all three can
            // load afterwards.
            mgr.LoadBundle("room");
            Assert.NotNull(mgr.LoadAssetFromBundle<Object>("common", "Wood"));
            Object glass = mgr.LoadAssetFromBundle<Object>("shaders", "Glass");
            Assert.NotNull(glass);
            Assert.NotNull(mgr.LoadAssetFromBundle<Object>("room", "Room"));

            // The differently cased "Shaders" reaches the same bundle and raises its count to two.
            // That is why the first unload keeps Glass alive and the second destroys it.
            mgr.LoadBundle("Shaders");
            mgr.UnLoadBundle("shaders");
            Assert.True(glass);
            mgr.UnLoadBundle("shaders");
            Assert.False(glass);
            Assert.Null(mgr.LoadAssetFromBundle<Object>("shaders", "Glass"));
            mgr.UnLoadBundle("common");
            // These release the bundles that are still loaded.
            mgr.UnLoadBundle("StreamingAssets");
        }
    }

    [Fact]
    public void TestRotateOrbitsItsTarget()
    {
        using (Table table = new Table())
        {
            Host.LoadScene(1);
            Transform orbit = Table.Find<TestRotate>("Orbit").transform;
            for (int i = 0; i < 90; i++) Host.Frame(0.02f);
            // 90 frames of 0.02 s, 1.8 s in all, must end at (0,0,60) within 0.01. The position is
            // printed if the check fails.
            Assert.True(Vector3.Distance(new Vector3(0, 0, 60), orbit.position) < 0.01f, orbit.position.ToString());
        }
    }
}
