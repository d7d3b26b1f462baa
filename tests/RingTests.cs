/*
 * Drives the phone side of the program. A phone Client reports its name and standing state, and a
 * phone line in tracker.txt places it on the desk; the program then raises picture rings from the
 * file server and reacts to the phone's status messages. StandingPhone must run first in each test
 * that uses a phone. SetTracker later overwrites the whole tracker file to change or remove that
 * phone line. The tests then step frames and check the rings, centre picture, effects and what the
 * phone received.
 */
using System.IO;
using System.Linq;
using LordeTra.MettingPro;
using UnityEngine;
using Xunit;

public class RingTests
{
    /// <summary>
    /// Prefix for phone messages; each send appends the msg object and two closing braces.
    /// </summary>
    const string Phone = "{\"msgType\":1,\"msgId\":0,\"msg\":";

    /// <summary>A phone that has sent its name, stands and lies on the desk, with its rings shown.</summary>
    static void StandingPhone(Table table, Adapter adapter, Client phone)
    {
        Host.LoadScene(1);
        Assert.True(table.RunUntil(adapter.Linked));
        phone.Send(Phone + "{\"name\":\"Ann\",\"phoneid\":\"imei1\"}}");
        // standing 0 is what sets phoneStanding here; the later standing 1 clears it.
        phone.Send(Phone + "{\"standing\":0}}");
        Assert.True(table.RunUntil(() => PhoneMgr.me.phoneStanding && CameraDeviceMgr.instance.media.gameObject.activeSelf));
        // Appending keeps the init and device lines that Table wrote.
        File.AppendAllText(table.InFolder("tracker.txt"), "phone 0.5 0.6 1\n");
        // The rings wait for the server's picture list, so this wait allows up to 20 s with 0.05 s
        // frames.
        Assert.True(table.RunUntil(() => PicsEffectMgr.me.cyclinderUp.activeSelf, 0.05f, 20000));
        table.Run(3f, 0.05f);
    }

    static string[] Pictures(Transform ring)
    {
        // Texture names in child order; throws if an item's material has no texture.
        return ring.GetComponentsInChildren<RotateItem>().Select(i => i.mp.sharedMaterial.mainTexture.name).ToArray();
    }

    static void SetTracker(Table table, string phoneLine)
    {
        // Overwrites the whole file; an empty phoneLine leaves no phone on the desk.
        File.WriteAllText(table.InFolder("tracker.txt"), "init 1\ndevice 0\n" + phoneLine);
    }

    [Fact]
    public void StandingPhoneRaisesRingsOfTheServersPicturesAndLosingItRemovesThem()
    {
        using (Table table = new Table(serverFiles: true))
        using (Adapter adapter = new Adapter(table.folder, true))
        using (Client phone = adapter.Connect())
        {
            StandingPhone(table, adapter, phone);
            PicsEffectMgr pics = PicsEffectMgr.me;
            Assert.Equal(new[] { "default_01.png", "default_02.png", "default_03.png", "default_04.png", "default_05.png", "default_06.png" }, Pictures(pics.downPicsRoot));
            // The ring has twelve children, while Pictures lists six RotateItems from it.
            Assert.Equal(12, pics.downPicsRoot.childCount);
            // Substring(8, 2) takes the number, e.g. default_07.png gives 07. The up ring starts
            // at 07 and wraps after 08 back to 01.
            Assert.Equal(new[] { "07", "08", "01", "02", "03", "04", "05", "06", "07", "08", "01", "02" }, Pictures(pics.upPicsRoot).Select(n => n.Substring(8, 2)));
            Assert.All(pics.upPicsRoot.GetComponentsInChildren<RotateItem>(), i => Assert.Equal(1f, i.mp.sharedMaterial.color.a, 2));
            Assert.True(CameraDeviceMgr.instance.phoneEffect.gameObject.activeSelf);
            Assert.True(phone.Got("{\"checkstanding\":1}"));
            // The Euler angles must differ after 0.5 s more, which shows that the up ring turns.
            Quaternion turned = pics.upPicsRoot.localRotation;
            table.Run(0.5f);
            Assert.NotEqual(turned.eulerAngles, pics.upPicsRoot.localRotation.eulerAngles);

            // With third value 0, handLeaveEffect is on after 2.5 s and handLeaveEffect_Bot 4.5 s
            // later. Value 3 then turns haveHandEffect on and handLeaveEffect off.
            SetTracker(table, "phone 0.5 0.6 0\n");
            table.Run(2.5f);
            Assert.True(PhoneMgr.me.handLeaveEffect.activeSelf);
            table.Run(4.5f);
            Assert.True(PhoneMgr.me.handLeaveEffect_Bot.activeSelf);
            SetTracker(table, "phone 0.5 0.6 3\n");
            table.Run(0.2f);
            Assert.True(PhoneMgr.me.haveHandEffect.activeSelf);
            Assert.False(PhoneMgr.me.handLeaveEffect.activeSelf);

            phone.Send(Phone + "{\"standing\":1}}");
            Assert.True(table.RunUntil(() => !PhoneMgr.me.phoneStanding));
            // With no phone line, both rings are emptied, hasPhone is cleared and the phone is
            // sent checkstanding 0.
            SetTracker(table, "");
            table.Run(0.2f);
            Assert.Equal(0, pics.downPicsRoot.childCount + pics.upPicsRoot.childCount);
            Assert.False(PhoneMgr.me.hasPhone);
            Assert.True(table.RunUntil(() => phone.Got("{\"checkstanding\":0}")));
        }
    }

    [Fact]
    public void ListRequestThatFailsFallsBackToTheDefaultList()
    {
        // No adapter: the file server is down.
        using (Table table = new Table("init 1\ndevice 0\nphone 0.5 0.6 1\n"))
        {
            // Without an adapter no phone message can arrive, so the IMEI and the standing flag
            // are set on PhoneMgr directly.
            Host.LoadScene(1);
            PhoneMgr.me.getImeiNumer = "imei1";
            PhoneMgr.me.phoneStanding = true;
            // Table collects every Host log line, so the wait can look for the program's own log
            // text.
            Assert.True(table.RunUntil(() => table.Logged("获取默认图片"), 0.05f, 20000));
        }
    }

    [Fact]
    public void PhoneCommandsScrollChangeClickAndSwitch()
    {
        using (Table table = new Table(serverFiles: true))
        using (Adapter adapter = new Adapter(table.folder, true))
        using (Client phone = adapter.Connect())
        {
            StandingPhone(table, adapter, phone);
            PicsEffectMgr pics = PicsEffectMgr.me;
            phone.Send(Phone + "{\"status\":\"scroll\",\"id\":-3}}");
            // A scroll of -3 turns the down ring to about 120 degrees around y.
            Assert.True(table.RunUntil(() => Mathf.Abs(pics.downPicsRoot.localEulerAngles.y - 120) < 0.5f));

            phone.Send(Phone + "{\"status\":\"change\",\"id\":1}}");
            // Waiting for the count to rise first makes sure the change tween has started, so the
            // next wait sees it end and not the state before it.
            Assert.True(table.RunUntil(() => pics.tweenChangeCount > 0));
            Assert.True(table.RunUntil(() => pics.tweenChangeCount == 0));
            Assert.Same(pics.upPicsRoot, pics.curInteractiveRoot);
            // The down ring's parent now sits more than 5 above the up ring's, and the up ring
            // holds the six items 07, 08 and 01 to 04.
            Assert.True(pics.downPicsRoot.parent.localPosition.y > pics.upPicsRoot.parent.localPosition.y + 5);
            Assert.Equal(6, pics.upPicsRoot.GetComponentsInChildren<RotateItem>().Length);
            Assert.Equal(new[] { "07", "08", "01", "02", "03", "04" }, Pictures(pics.upPicsRoot).Select(n => n.Substring(8, 2)));

            phone.Send(Phone + "{\"status\":\"click\",\"id\":8}}");
            Assert.True(table.RunUntil(() => CenterSelectedMgr.me != null && CenterSelectedMgr.me.isShow));
            MeshRenderer center = pics.curCenterObj.GetComponent<MeshRenderer>();
            // Click 8 shows default_08.png in the centre at scale 6.
            Assert.Equal("default_08.png", center.sharedMaterial.mainTexture.name);
            Assert.Equal(new Vector3(6, 6, 6), pics.curCenterObj.transform.localScale);
            Assert.True(pics.isBigShowing);

            phone.Send(Phone + "{\"status\":\"scroll\",\"id\":3}}");
            // A scroll while the picture is big swaps the centre texture to default_03.png; half a
            // second later its alpha is back at 1.
            Assert.True(table.RunUntil(() => center.sharedMaterial.mainTexture.name == "default_03.png"));
            table.Run(0.5f);
            Assert.Equal(1f, center.sharedMaterial.color.a, 2);

            phone.Send(Phone + "{\"status\":\"tosmall\",\"id\":0}}");
            Assert.True(table.RunUntil(() => phone.Got("{\"tosmall\":1}")));
            Assert.True(table.RunUntil(() => pics.curCenterObj == null));
            Assert.False(pics.isBigShowing);

            phone.Send(Phone + "{\"status\":\"switch\",\"id\":2}}");
            // Waiting for the status to leave End first shows the switch began; otherwise the last
            // wait could pass on the old rings.
            Assert.True(table.RunUntil(() => pics.GetResStatus() != PicsEffectMgr.CheckResStatus.End));
            Assert.True(table.RunUntil(() => adapter.Printed("getPicList_789456123_imei1_images")));
            Assert.True(table.RunUntil(() => pics.downPicsRoot.childCount == 12 && pics.GetResStatus() == PicsEffectMgr.CheckResStatus.End));
        }
    }

    [Fact]
    public void TouchBesideTheCentrePictureSendsItBack()
    {
        using (Table table = new Table(serverFiles: true))
        using (Adapter adapter = new Adapter(table.folder, true))
        using (Client phone = adapter.Connect())
        {
            StandingPhone(table, adapter, phone);
            phone.Send(Phone + "{\"status\":\"click\",\"id\":2}}");
            Assert.True(table.RunUntil(() => CenterSelectedMgr.me != null && CenterSelectedMgr.me.isShow));
            // Screen point of the centre picture: touching it keeps the view, and touching (20,
            // 20) closes it and sends the phone tosmall 1.
            Vector3 onPicture = Camera.main.WorldToScreenPoint(PicsEffectMgr.me.curCenterObj.transform.position);
            Host.Touch(onPicture);
            Assert.True(CenterSelectedMgr.me.isShow);
            Host.Touch(new Vector2(20, 20));
            Assert.False(CenterSelectedMgr.me.isShow);
            Assert.True(table.RunUntil(() => phone.Got("{\"tosmall\":1}")));
            Assert.True(table.RunUntil(() => PicsEffectMgr.me.curCenterObj == null));
        }
    }

    [Fact]
    public void AnimationEventFadesTheRingItemsIn()
    {
        using (Table table = new Table(serverFiles: true))
        using (Adapter adapter = new Adapter(table.folder, true))
        using (Client phone = adapter.Connect())
        {
            StandingPhone(table, adapter, phone);
            RotateItem[] items = PicsEffectMgr.me.upPicsRoot.GetComponentsInChildren<RotateItem>();
            // sharedMaterial is the material the renderers share, so alpha 0 hides every renderer
            // that uses it until DelayCossMatColor fades it back.
            foreach (RotateItem item in items) item.mp.sharedMaterial.color = new Color(1, 1, 1, 0);
            PicsEffectMgr.me.circleParent.GetComponent<DelayCauss>().DelayCossMatColor();
            // After 1.1 s of 0.1 s frames, every item must be back at alpha 1.
            table.Run(1.1f);
            Assert.All(items, i => Assert.Equal(1f, i.mp.sharedMaterial.color.a, 2));
        }
    }
}
