/*
 * Boot tests run scene 0 through Host inside a Table fixture. The first checks the splash fade
 * timing and the switch to scene 1. The second copies the server files, then checks that the
 * program starts two processes from its folder, links to the relay, takes a phone's name and
 * serves a picture over HTTP on port 3393. The finally block kills those processes even when an
 * assertion fails.
 */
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
            // Half a second in, the splash shows splash_1 with its alpha nearly faded out, between
            // 0.005 and 0.02.
            table.Run(0.5f);
            Assert.Equal("splash_1", splash.texture.name);
            Assert.InRange(splash.color.a, 0.005f, 0.02f);
            table.Run(1f);
            Assert.Equal(1, Host.loadedScene);
            // A destroyed Unity object converts to false, so this checks that the splash was
            // destroyed when scene 1 loaded.
            Assert.False(splash);
            Assert.NotNull(CameraDeviceMgr.instance);
        }
    }

    [Fact]
    public void AdapterAndNginxStartFromTheProgramFolder()
    {
        using (Table table = new Table(serverFiles: true))
        {
            try
            {
                Host.LoadScene(0);
                // A count of two covers both the relay and nginx started in the table folder.
                Assert.True(table.RunUntil(() => Processes.StartedIn(table.folder).Count == 2));
                Assert.True(table.RunUntil(() => Host.loadedScene == 1 && Table.Linked(), 0.05f, 20000));
                // No Adapter object exists here, so the phone connects straight to port 3390,
                // where the relay started by the program listens.
                using (Client phone = new Client(3390))
                {
                    // The relay drops what comes before it has taken the table's link, so the name is sent again now and then.
                    int frames = 0;
                    Assert.True(table.RunUntil(() =>
                    {
                        // With frames starting at 0, the name goes out on the first call and then
                        // on every twentieth.
                        if (frames++ % 20 == 0) phone.Send("{\"msgType\":1,\"msgId\":0,\"msg\":{\"name\":\"Ann\",\"phoneid\":\"imei1\"}}");
                        return ClientConnectInfo.instance.clientTextName.text == "Ann";
                    }));
                }
                string picture = null;
                // Fetch returns null until nginx answers, so RunUntil keeps polling.
                Assert.True(table.RunUntil(() => (picture = Fetch("http://127.0.0.1:3393/789456123/default_01.png")) != null));
                // A PNG's first chunk is IHDR, and those ASCII letters survive the string decode.
                Assert.Contains("IHDR", picture);
            }
            finally
            {
                Processes.KillAll(table.folder);
            }
        }
    }

    /// <summary>
    /// Any WebException, whether a refused connection or an HTTP error, becomes null so that
    /// callers can poll.
    /// </summary>
    static string Fetch(string url)
    {
        try
        {
            using (var web = new System.Net.WebClient()) return web.DownloadString(url);
        }
        catch (System.Net.WebException)
        {
            return null;
        }
    }
}
