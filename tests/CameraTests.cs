/*
 * Camera tests load scene 1 with a tracker script given to Table, made of lines such as init,
 * device and computer. They check what the table shows: where the bubble group goes when a
 * computer is reported, the tip shown for each init or device failure, and the phone prompt after
 * a minute without a link. Ready waits for init to report and the video to appear.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CameraTests
{
    /// <summary>
    /// -999 is the status before init reports, so Ready needs init to have reported and the video
    /// object to be active.
    /// </summary>
    static bool Ready() { return PQMeeting.instance.get_init_status != -999 && CameraDeviceMgr.instance.media.gameObject.activeSelf; }

    [Fact]
    public void LaptopMovesTheBubbleGroupToTheFlippedPoint()
    {
        using (Table table = new Table("init 1\ndevice 0\ncomputer 0.25 0.1 0.2 0.1 1\n"))
        {
            Host.LoadScene(1);
            table.Run(3.2f);
            Assert.True(table.RunUntil(Ready));
            table.Run(0.2f);
            Assert.False(CameraDeviceMgr.instance.debugImage.gameObject.activeSelf);
            Assert.NotNull(CameraDeviceMgr.instance.camera_Tex.texture);
            // Both expected values come from the five numbers on the script's computer line.
            Assert.Equal(new Vector2(2880, 1944), BrainStormMgr.me.bubbleGroupRect.anchoredPosition);
            Assert.Equal(new Vector2(384, 108), BrainStormMgr.me.computerSize);
        }
    }

    /// <summary>
    /// Init -1 and device -1 give the same tip, and so do init -2 and device -2. Init 0 alone gives
    /// "Init Failed.".
    /// </summary>
    [Theory]
    [InlineData("init -1\n", "Camera device not detected.")]
    [InlineData("init -2\n", "Touch device not detected.")]
    [InlineData("init 0\n", "Init Failed.")]
    [InlineData("init 1\ndevice -1\n", "Camera device not detected.")]
    [InlineData("init 1\ndevice -2\n", "Touch device not detected.")]
    public void EachFailureShowsItsTip(string tracker, string tip)
    {
        using (Table table = new Table(tracker))
        {
            Host.LoadScene(1);
            table.Run(3.2f);
            Assert.True(table.RunUntil(() => PQMeeting.instance.get_init_status != -999));
            table.Run(2.2f);
            Assert.True(ClientConnectInfo.instance.connectTip.activeSelf);
            Assert.Equal(tip, ClientConnectInfo.instance.tipText.text);
            // A failed init keeps the video hidden and the debug image shown.
            bool initFailed = !tracker.StartsWith("init 1");
            Assert.NotEqual(initFailed, CameraDeviceMgr.instance.media.gameObject.activeSelf);
            Assert.Equal(initFailed, CameraDeviceMgr.instance.debugImage.gameObject.activeSelf);
        }
    }

    [Fact]
    public void PhonePromptAfterSixtySecondsWithoutLink()
    {
        using (Table table = new Table())
        {
            Host.LoadScene(1);
            table.Run(3.2f);
            Assert.True(table.RunUntil(Ready));
            // At about 50 seconds the prompt is still hidden. After 14 more seconds, past the
            // sixty-second mark, it must show.
            table.Run(50f, 0.5f);
            Assert.False(ClientConnectInfo.instance.connectTip.activeSelf);
            table.Run(14f, 0.5f);
            Assert.True(ClientConnectInfo.instance.connectTip.activeSelf);
            Assert.StartsWith("Please open mobie phone", ClientConnectInfo.instance.tipText.text);
            // Reporting a connection hides the prompt again.
            ClientConnectInfo.instance.ShowConnection("Ann");
            Assert.False(ClientConnectInfo.instance.connectTip.activeSelf);
        }
    }
}
