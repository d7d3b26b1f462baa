/*
 * Config tests load scene 1 and check how Config/EnvConfig.xml in the table folder places the
 * camera, the desk and the effects root. They also cover a deleted file, which is logged and
 * leaves the defaults, and an edited file, which only Shift+R rereads. The last test checks that
 * Escape quits. Each test needs one Host frame after loading so the scene can read the config.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ConfigTests
{
    [Fact]
    public void ConfigPlacesCameraDeskAndEffectsRoot()
    {
        using (Table table = new Table())
        {
            Host.LoadScene(1);
            Host.Frame(0.02f);
            Camera cam = Camera.main;
            Assert.Equal(new Vector3(0, 150, 0), cam.transform.position);
            // Compared to three decimal places, because the Euler angle read back from the
            // transform is a float.
            Assert.Equal(60f, cam.transform.eulerAngles.x, 3);
            Assert.Equal(60f, cam.fieldOfView);
            Transform desk = CameraDeviceMgr.instance.desk.transform;
            Assert.Equal(new Vector3(16, 1, 10), desk.localScale);
            Assert.Equal(new Vector3(0, 0, 80), desk.localPosition);
            // The effects root must follow the desk's position.
            Assert.Equal(desk.localPosition, PicsEffectMgr.me.root.localPosition);
        }
    }

    [Fact]
    public void MissingConfigIsLoggedAndChangesNothing()
    {
        using (Table table = new Table())
        {
            File.Delete(table.InFolder("Config/EnvConfig.xml"));
            Host.LoadScene(1);
            Host.Frame(0.02f);
            Assert.True(table.Logged("初始化配置失败"));
            // Without the file the camera stays at the origin and the desk at unit scale.
            Assert.Equal(Vector3.zero, Camera.main.transform.position);
            Assert.Equal(Vector3.one, CameraDeviceMgr.instance.desk.transform.localScale);
            // The rest goes on without it: the rings start at the bottom and a message still types into its bubble.
            Assert.Same(PicsEffectMgr.me.downPicsRoot, PicsEffectMgr.me.curInteractiveRoot);
            BrainStormMgr.me.OnMessage(new LordeTra.Command.PadSayHelloMsg { action = "add", id = 1, text = "Hi", user = "Ann", time = "10:00" });
            // Twenty frames of 0.1 s give the typewriter two seconds to finish "Hi".
            for (int i = 0; i < 20; i++) Host.Frame(0.1f);
            Assert.Equal("Hi", BrainStormMgr.me.bubbleGroupRect.GetComponentInChildren<TypewriterEffect>().getText.text);
        }
    }

    [Fact]
    public void ShiftRRereadsTheEditedFile()
    {
        using (Table table = new Table())
        {
            Host.LoadScene(1);
            Host.Frame(0.02f);
            string path = table.InFolder("Config/EnvConfig.xml");
            // These exact attribute strings must be in the file. If they are not, Replace changes
            // nothing and the later asserts fail.
            File.WriteAllText(path, File.ReadAllText(path).Replace("height=\"150\"", "height=\"120\"").Replace("horizonOffset=\"0\"", "horizonOffset=\"5\""));
            Host.PressKeys(KeyCode.R);
            Host.Frame(0.02f);
            // R on its own does not reread, so the height stays at 150.
            Assert.Equal(150f, Camera.main.transform.position.y);
            Host.PressKeys(KeyCode.LeftShift, KeyCode.R);
            Host.Frame(0.02f);
            Assert.Equal(120f, Camera.main.transform.position.y);
            // A horizonOffset of 5 moves the desk's x from 0 to 5, and the effects root follows
            // it.
            Assert.Equal(new Vector3(5, 0, 80), CameraDeviceMgr.instance.desk.transform.localPosition);
            Assert.Equal(new Vector3(5, 0, 80), PicsEffectMgr.me.root.localPosition);
        }
    }

    [Fact]
    public void EscapeQuits()
    {
        using (Table table = new Table())
        {
            Host.LoadScene(1);
            Host.Frame(0.02f);
            Assert.False(Host.quitRequested);
            Host.PressKeys(KeyCode.Escape);
            Host.Frame(0.02f);
            Assert.True(Host.quitRequested);
        }
    }
}
