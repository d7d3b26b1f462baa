/*
 * Drives the pad side of the program end to end. Each test builds a fresh Table, connects a pad
 * Client through an Adapter and sends it JSON strings. It then steps frames until the scene shows
 * the expected items, chat bubbles, list entries or centre picture. The static helpers build the
 * message text and read scene state, so the tests only send and check. NamedPad must come first in
 * each test, because it loads scene 1 and waits for the link and the pad's name before anything
 * else is sent.
 */
using System.IO;
using System.Linq;
using LordeTra.MettingPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class PadTests
{
    /// <summary>
    /// Prefix of an item message that leaves the msg object open; Act appends that object and the
    /// two closing braces.
    /// </summary>
    const string Item = "{\"msgType\":2,\"msgId\":1,\"msg\":";

    /// <summary>Scene 1 linked to the adapter, and a pad that has sent its name.</summary>
    static Client NamedPad(Table table, Adapter adapter)
    {
        Host.LoadScene(1);
        // RunUntil returns false after 10 s without the link, so the assert fails here instead of
        // a later send going nowhere.
        Assert.True(table.RunUntil(adapter.Linked));
        Client pad = adapter.Connect();
        pad.Send("{\"msgType\":2,\"msgId\":0,\"msg\":{\"name\":\"Pad\"}}");
        // Waiting until the name is shown makes sure the name message has been handled before any
        // test message is sent.
        Assert.True(table.RunUntil(() => ClientConnectInfo.instance.clientTextName.text == "Pad"));
        return pad;
    }

    static RawImage[] Items() { return CameraDeviceMgr.instance.consoleTransform.GetComponentsInChildren<RawImage>(); }

    /// <summary>
    /// True only for exactly one picture under the console whose texture is set and has the given
    /// name. The texture check uses the Unity object bool test, so a missing texture gives false
    /// instead of throwing.
    /// </summary>
    static bool OnlyItem(string texture) { RawImage[] items = Items(); return items.Length == 1 && items[0].texture && items[0].texture.name == texture; }

    /// <summary>
    /// Rounds each entry's y to whole units so the exact comparisons ignore float noise, e.g.
    /// -249.9996 becomes -250.
    /// </summary>
    static float[] Ys(BrainItem[] items) { return items.Select(b => (float)System.Math.Round(b.rectTransform.anchoredPosition.y)).ToArray(); }

    /// <summary>
    /// Throws if no centre object is shown, so callers either wait for the centre view first or
    /// test curCenterObj for null instead.
    /// </summary>
    static string Center() { return PicsEffectMgr.me.curCenterObj.GetComponent<MeshRenderer>().sharedMaterial.mainTexture.name; }

    static string Act(string action, int id, int src = 0, int x = 0, int y = 0)
    {
        // E.g. Act("add", 1, 2, 5000, 2500) appends
        // {"action":"add","id":1,"src":2,"x":5000,"y":2500}}. src, x and y default to 0 for
        // actions that need only the id.
        return Item + "{\"action\":\"" + action + "\",\"id\":" + id + ",\"src\":" + src + ",\"x\":" + x + ",\"y\":" + y + "}}";
    }

    static string Say(string action, int id, string text)
    {
        // The text goes in without escaping, so it must not contain quotes or backslashes; user
        // and time are fixed.
        return "{\"msgType\":2,\"msgId\":2,\"msg\":{\"action\":\"" + action + "\",\"id\":" + id + ",\"text\":\"" + text + "\",\"user\":\"Ann\",\"time\":\"10:00\"}}";
    }

    /// <summary>
    /// Commands carry the pad id P1, which also appears in the picture folder path of the upload
    /// test.
    /// </summary>
    static string Command(string command) { return "{\"msgType\":2,\"msgId\":3,\"msg\":{\"command\":\"" + command + "\",\"id\":\"P1\"}}"; }

    [Fact]
    public void PadItemsAddMoveEnlargeWrapAndDelete()
    {
        using (Table table = new Table())
        using (Adapter adapter = new Adapter(table.folder))
        using (Client pad = NamedPad(table, adapter))
        {
            // Item 1 shows picture source 2, which is pad_2.
            pad.Send(Act("add", 1, 2, 5000, 2500));
            Assert.True(table.RunUntil(() => OnlyItem("pad_2")));
            RawImage item = Items()[0];
            // Run(0.6f) steps six 0.1 s frames before the resting position is checked.
            table.Run(0.6f);
            Assert.Equal(new Vector2(1920, 1620), item.rectTransform.anchoredPosition);
            pad.Send(Act("move", 1, 0, 1000, 1000));
            pad.Send(Act("up", 1, 0, 9000, 9000));
            Assert.True(table.RunUntil(() => item.rectTransform.anchoredPosition == new Vector2(384, 1944)));

            pad.Send(Act("add", 2, 1, 2000, 2000));
            pad.Send(Act("enlarge", 2));
            // CenterSelectedMgr.me may still be null before the centre view first appears, hence
            // the null check inside the wait.
            Assert.True(table.RunUntil(() => CenterSelectedMgr.me != null && CenterSelectedMgr.me.isShow));
            Assert.Equal("pad_1", Center());
            // Enlarging item 2 leaves item 1 where the move put it.
            Assert.Equal(new Vector2(384, 1944), item.rectTransform.anchoredPosition);
            // Left from pad_1 wraps round to pad_4, and right comes back to pad_1.
            pad.Send(Act("left", 2));
            Assert.True(table.RunUntil(() => Center() == "pad_4"));
            pad.Send(Act("right", 2));
            Assert.True(table.RunUntil(() => Center() == "pad_1"));

            // Deleting the enlarged item clears the centre view, and item 1's RawImage is then the
            // only one left.
            pad.Send(Act("delete", 2));
            Assert.True(table.RunUntil(() => PicsEffectMgr.me.curCenterObj == null));
            Assert.Equal(new[] { item }, Items());
        }
    }

    [Fact]
    public void BubblesAlternateSidesAndTheSeventhAndEighthWaitInOrderUntilOthersFade()
    {
        // The tracker adds a computer line to the default init and device lines; with it the
        // bubble group is expected at (1920, 1080).
        using (Table table = new Table("init 1\ndevice 0\ncomputer 0.5 0.5 0.2 0.2 1\n"))
        using (Adapter adapter = new Adapter(table.folder))
        using (Client pad = NamedPad(table, adapter))
        {
            RectTransform group = BrainStormMgr.me.bubbleGroupRect;
            Assert.True(table.RunUntil(() => group.anchoredPosition == new Vector2(1920, 1080)));
            // All eight messages go out before any frame runs.
            for (int i = 1; i <= 8; i++) pad.Send(Say("add", i, "Idea " + i));
            // Frames of 0.1 s here; the first bubble is caught while it still types, so its text
            // is a proper prefix of Idea 1.
            Assert.True(table.RunUntil(() => group.childCount == 1, 0.1f));
            Text first = group.GetComponentInChildren<TypewriterEffect>().getText;
            Assert.True(first.text.Length < 6 && "Idea 1".StartsWith(first.text));
            Assert.True(table.RunUntil(() => group.childCount == 6, 0.1f));
            // Four more seconds bring no seventh bubble.
            table.Run(4f);
            Assert.Equal(6, group.childCount);
            Assert.Equal(Enumerable.Range(1, 6).Select(i => "Idea " + i), group.GetComponentsInChildren<TypewriterEffect>().Select(t => t.getText.text));
            // Odd ones left, even ones mirrored right; each pushes back the older ones on its side.
            Assert.Equal(new[] { 0.6, -0.6, 0.8, -0.8, 1, -1 }, group.Cast<Transform>().Select(b => System.Math.Round(b.localScale.x, 2)));
            // The newest bubble sits at (384, 216), while the oldest has been pushed more than 600
            // left and above y 516.
            RectTransform b1 = (RectTransform)group.GetChild(0), b6 = (RectTransform)group.GetChild(5);
            Assert.True(b1.anchoredPosition.x < -600 && b1.anchoredPosition.y > 216 + 300);
            Assert.Equal(new Vector2(384, 216), b6.anchoredPosition);

            // The two that waited follow in the order they came, in the bubbles and in the list (newest on top).
            Assert.True(table.RunUntil(() => BrainStormMgr.me.scroll.content.childCount == 8, 0.1f));
            table.Run(1f);
            // Reverse().Take(2) reads the last two bubbles last first, so Idea 8 is the last child
            // and Idea 7 the one before it.
            Assert.Equal(new[] { "Idea 8", "Idea 7" }, group.GetComponentsInChildren<TypewriterEffect>().Reverse().Take(2).Select(t => t.getText.text));
            // Entries 7 and 8 in id order: 8 is on top at -30 and 7 one step of 220 lower at -250.
            Assert.Equal(new[] { -250f, -30f }, Ys(BrainStormMgr.me.scroll.content.GetComponentsInChildren<BrainItem>().OrderBy(b => b.msgId).Skip(6).ToArray()));
        }
    }

    [Fact]
    public void ListTakesTheNewestOnTopAndEditAndDeleteMoveTheOthers()
    {
        using (Table table = new Table())
        using (Adapter adapter = new Adapter(table.folder))
        using (Client pad = NamedPad(table, adapter))
        {
            RectTransform content = BrainStormMgr.me.scroll.content;
            pad.Send(Say("add", 1, "one"));
            pad.Send(Say("add", 2, "two"));
            pad.Send(Say("add", 3, "three"));
            // Each entry is 160 high, with 60 between.
            Assert.True(table.RunUntil(() => content.childCount == 3, 0.1f));
            table.Run(1f);
            BrainItem[] items = content.GetComponentsInChildren<BrainItem>().OrderBy(b => b.msgId).ToArray();
            // In id order, entry 3 is on top at -30 and each older one is 220 (160 + 60) lower.
            // The content is 3 × 220 = 660 high.
            Assert.Equal(new[] { -470f, -250f, -30f }, Ys(items));
            Assert.Equal(660, content.sizeDelta.y, 2);

            // The longer text grows entry 2 from 160 to 209 high. The extra 49 push entry 1 down
            // to -519 and the content to 709, while entry 3 above stays at -30.
            pad.Send(Say("edit", 2, "a longer text of 30 bytes here"));
            Assert.True(table.RunUntil(() => items[1].typewriter.getText.text == "a longer text of 30 bytes here", 0.1f));
            table.Run(0.6f);
            Assert.Equal(209, items[1].rectTransform.sizeDelta.y, 2);
            Assert.Equal(new[] { -519f, -250f, -30f }, Ys(items));
            Assert.Equal(709, content.sizeDelta.y, 2);

            // Deleting entry 3 moves entry 2 up to -30 and entry 1 to -30 - 209 - 60 = -299. The
            // content loses 220 and is 489 high.
            pad.Send(Say("delete", 3, ""));
            Assert.True(table.RunUntil(() => items[2] == null));
            table.Run(0.6f);
            Assert.Equal(new[] { -299f, -30f }, Ys(items.Take(2).ToArray()));
            Assert.Equal(489, content.sizeDelta.y, 2);

            // An empty message finishes typing at once, so its bubble fades like the others; its entry takes an edit before it starts typing.
            pad.Send(Say("add", 4, ""));
            // The two remaining entries plus the empty one make three BrainItems.
            Assert.True(table.RunUntil(() => Object.FindObjectsOfType<BrainItem>().Length == 3));
            // The edit goes straight to OnMessage instead of through the pad.
            BrainStormMgr.me.OnMessage(new LordeTra.Command.PadSayHelloMsg { action = "edit", id = 4, text = "four", user = "Ann", time = "10:01" });
            // After 11 s every bubble, the empty one included, is gone from the group.
            table.Run(11f);
            Assert.Equal(0, BrainStormMgr.me.bubbleGroupRect.childCount);
        }
    }

    [Fact]
    public void UploadFinishLoadsServerPicturesAndReloadAndOfflineClear()
    {
        using (Table table = new Table(serverFiles: true))
        using (Adapter adapter = new Adapter(table.folder, true))
        using (Client pad = NamedPad(table, adapter))
        {
            // The pictures are written under the nginx tree that serverFiles copied, in the folder
            // the logged list request below names.
            string images = table.InFolder("nginx/html/img/789456123/P1/images");
            Directory.CreateDirectory(images);
            // Each file holds its own name as text; only texture names are compared.
            foreach (string name in new[] { "a.png", "b.png", "c.png" }) File.WriteAllText(Path.Combine(images, name), name);
            // A second name message renames the pad to Meeting pad.
            pad.Send("{\"msgType\":2,\"msgId\":4,\"msg\":{\"name\":\"Meeting pad\"}}");
            pad.Send(Say("add", 1, "Idea"));
            // An item added before the uploaded list has come waits for it.
            pad.Send(Command("uploadfinish"));
            pad.Send(Act("add", 1, 3, 3000, 3000));
            // Waits both for the list request in the log and for the chat entry in the list.
            Assert.True(table.RunUntil(() => table.Logged("getPicList_789456123_P1_images") && BrainStormMgr.me.scroll.content.childCount == 1));
            Assert.Equal("Meeting pad", ClientConnectInfo.instance.clientTextName.text);
            // Source 3 of the uploaded a, b, c is c.png.
            Assert.True(table.RunUntil(() => OnlyItem("c.png")));
            pad.Send(Act("enlarge", 1));
            Assert.True(table.RunUntil(() => CenterSelectedMgr.me != null && CenterSelectedMgr.me.isShow));
            Assert.Equal("c.png", Center());
            // Right from the last uploaded picture wraps round to a.png.
            pad.Send(Act("right", 1));
            Assert.True(table.RunUntil(() => Center() == "a.png"));

            // clear removes the items but keeps the uploaded list, so source 1 then shows a.png.
            pad.Send(Command("clear"));
            Assert.True(table.RunUntil(() => Items().Length == 0));
            pad.Send(Act("add", 2, 1, 3000, 3000));
            Assert.True(table.RunUntil(() => OnlyItem("a.png")));

            // reload empties and hides the list and removes the items; source 4 then shows pad_4
            // instead of an uploaded file.
            pad.Send(Command("reload"));
            Assert.True(table.RunUntil(() => Items().Length == 0));
            Assert.False(BrainStormMgr.me.scroll.gameObject.activeSelf);
            Assert.Equal(0, BrainStormMgr.me.scroll.content.childCount);
            pad.Send(Act("add", 3, 4, 3000, 3000));
            Assert.True(table.RunUntil(() => OnlyItem("pad_4")));
            // The offline message removes every item of the pad.
            pad.Send("{\"msgType\":2,\"msgId\":0,\"msg\":{\"offline\":1}}");
            Assert.True(table.RunUntil(() => Items().Length == 0));
        }
    }
}
