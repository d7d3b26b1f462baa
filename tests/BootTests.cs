using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BootTests
{
    [Fact]
    public void SplashFadesThenSceneOneLoads()
    {
        using (Table table = new Table())
        {
            Host.LoadScene(0);
            RawImage splash = Table.Find<RawImage>("Splash");
            table.Run(0.5f);
            Assert.Equal("splash_1", splash.texture.name);
            Assert.InRange(splash.color.a, 0.005f, 0.02f);
            table.Run(1f);
            Assert.Equal(1, Host.loadedScene);
            Assert.False(splash);
            Assert.NotNull(CameraDeviceMgr.instance);
        }
    }

    [Fact]
    public void FolderWithoutServerFilesStartsNothing()
    {
        using (Table table = new Table())
        {
            Host.LoadScene(0);
            table.Run(1.5f);
            System.Threading.Thread.Sleep(300);
            Assert.Empty(Processes.StartedIn(table.folder));
        }
    }
}
