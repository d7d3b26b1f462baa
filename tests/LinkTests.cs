/*
 * Link tests cover the table's TCP link to the relay and the messages phones and pads send through
 * it. Start sets up a table, an in-process Adapter relay and scene 1, then waits until the relay
 * has taken the link, so clients can send at once. One test plays the relay itself on port 3392 to
 * split a UTF-8 character across two reads, then closes the link and checks that the table's
 * receive loop does not burn CPU. The others check reconnecting, which pad counts, phone state and
 * the default picture folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LordeTra.Command;
using LordeTra.MettingPro;
using UnityEngine;
using Xunit;

public class LinkTests
{
    /// <summary>
    /// The caller owns both the returned table and the adapter and must dispose of both.
    /// </summary>
    static Table Start(out Adapter adapter)
    {
        Table table = new Table();
        adapter = new Adapter(table.folder);
        Host.LoadScene(1);
        Assert.True(table.RunUntil(adapter.Linked));
        return table;
    }

    [Fact]
    public void TableSendsItsIdAndReconnects()
    {
        Adapter adapter;
        using (Table table = Start(out adapter))
        {
            // 789456123 is the table id the relay prints on link. After the relay is stopped and
            // restarted, the table must link again and send it anew.
            Assert.True(table.RunUntil(() => adapter.Printed("table id 789456123 name")));
            adapter.Dispose();
            table.Run(1f);
            adapter = new Adapter(table.folder);
            Assert.True(table.RunUntil(() => adapter.Printed("table id 789456123"), 0.1f));
            adapter.Dispose();
        }
    }

    [Fact]
    public void CharacterSplitBetweenReadsStaysWholeAndAClosedLinkEndsTheReceiveLoop()
    {
        using (Table table = new Table())
        {
            // Here the test listens on 3392 itself, where the table connects, so it can shape the
            // bytes on the wire.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 3392);
            listener.Start();
            try
            {
                Host.LoadScene(1);
                Assert.True(table.RunUntil(listener.Pending));
                using (TcpClient link = listener.AcceptTcpClient())
                {
                    byte[] body = Encoding.UTF8.GetBytes("{\"msgType\":2,\"msgId\":0,\"msg\":{\"name\":\"Café\"}}");
                    byte[] header = new byte[6];
                    // The 6-byte header carries the body length as a ushort at offset 4, in
                    // BitConverter's machine byte order, and its first four bytes stay zero.
                    BitConverter.GetBytes((ushort)body.Length).CopyTo(header, 4);
                    // In UTF-8, é is the two bytes C3 A9. Cutting after C3 ends the first write in
                    // the middle of the character.
                    int cut = Array.IndexOf(body, (byte)0xC3) + 1;
                    link.GetStream().Write(header, 0, 6);
                    link.GetStream().Write(body, 0, cut);
                    // The pause makes the two halves arrive as separate reads.
                    Thread.Sleep(200);
                    link.GetStream().Write(body, cut, body.Length - cut);
                    // The wait accepts any "Caf" start, so a broken decode fails the exact check
                    // on the next line rather than timing out.
                    Assert.True(table.RunUntil(() => ClientConnectInfo.instance.clientTextName.text.StartsWith("Caf")));
                    Assert.Equal("Café", ClientConnectInfo.instance.clientTextName.text);
                }
                // The closed link ends the table's receive loop rather than leaving it spinning until the reconnect.
                TimeSpan before = Process.GetCurrentProcess().TotalProcessorTime;
                Thread.Sleep(1000);
                Assert.InRange((Process.GetCurrentProcess().TotalProcessorTime - before).TotalMilliseconds, 0, 500);
            }
            finally
            {
                listener.Stop();
            }
        }
    }

    [Fact]
    public void PadCommandsCountOnlyFromThePadThatSentItsName()
    {
        Adapter adapter;
        using (Table table = Start(out adapter))
        using (adapter)
        using (Client pad = adapter.Connect())
        using (Client other = adapter.Connect())
        {
            int handled = 0;
            // The handler adds each command's msgId. The other client's 100 must be ignored, so
            // the total should be 7.
            PQMLSocket.ParseCommand count = c => handled += c.msgId;
            PQMLSocket.parsePadCommandEvent += count;
            try
            {
                pad.Send("{\"msgType\":2,\"msgId\":0,\"msg\":{\"name\":\"Pad\"}}");
                Assert.True(table.RunUntil(() => ClientConnectInfo.instance.clientTextName.text == "Pad"));
                other.Send("{\"msgType\":2,\"msgId\":100,\"msg\":{\"command\":\"x\"}}");
                pad.Send("{\"msgType\":2,\"msgId\":7,\"msg\":{\"command\":\"x\"}}");
                Assert.True(table.RunUntil(() => handled != 0));
                // The extra half second gives a late 100 time to show up.
                table.Run(0.5f);
                Assert.Equal(7, handled);
            }
            finally
            {
                // The event is static, so it is unsubscribed in finally to keep the handler out of
                // later tests.
                PQMLSocket.parsePadCommandEvent -= count;
            }
        }
    }

    [Fact]
    public void PhoneNameStandingRemoveAndOffline()
    {
        Adapter adapter;
        using (Table table = Start(out adapter))
        using (adapter)
        using (Client phone = adapter.Connect())
        using (Client second = adapter.Connect())
        {
            ClientConnectInfo info = ClientConnectInfo.instance;
            phone.Send("{\"msgType\":1,\"msgId\":0,\"msg\":{\"name\":\"Ann\",\"phoneid\":\"imei1\"}}");
            Assert.True(table.RunUntil(() => PhoneMgr.me.getImeiNumer == "imei1"));
            Assert.Equal("Ann", info.clientTextName.text);
            Assert.Equal("link_ok", info.image.sprite.name);
            phone.Send("{\"msgType\":1,\"msgId\":0,\"msg\":{\"standing\":0}}");
            Assert.True(table.RunUntil(() => PhoneMgr.me.phoneStanding));
            // Removing a different phone id leaves imei1 in place.
            phone.Send("{\"msgType\":1,\"msgId\":0,\"msg\":{\"removephone\":\"other\"}}");
            phone.Send("{\"msgType\":1,\"msgId\":0,\"msg\":{\"standing\":1}}");
            Assert.True(table.RunUntil(() => !PhoneMgr.me.phoneStanding));
            Assert.Equal("imei1", PhoneMgr.me.getImeiNumer);

            second.Send("{\"msgType\":1,\"msgId\":0,\"msg\":{\"name\":\"Bob\",\"phoneid\":\"imei2\"}}");
            Assert.True(table.RunUntil(() => PhoneMgr.me.getImeiNumer == "imei2"));
            // Bob is now the current phone, so Ann going offline keeps link_ok.
            phone.Send("{\"msgType\":1,\"msgId\":0,\"msg\":{\"offline\":1}}");
            table.Run(0.5f);
            Assert.Equal("link_ok", info.image.sprite.name);
            second.Send("{\"msgType\":1,\"msgId\":0,\"msg\":{\"offline\":1}}");
            // Only the current phone going offline shows link_lost and clears the id.
            Assert.True(table.RunUntil(() => info.image.sprite.name == "link_lost"));
            Assert.Null(PhoneMgr.me.getImeiNumer);
        }
    }

    [Fact]
    public void DefaultFilesFirstRunResetAndSave()
    {
        using (Table table = new Table())
        {
            string tableDir = table.InFolder("nginx/html/img/789456123"), defaults = table.InFolder("DefaultContent");
            Host.LoadScene(1);
            table.Run(0.5f);
            // On the first run the eight default files are copied into the table's picture folder.
            Assert.Equal(8, Directory.GetFiles(tableDir).Length);
            File.WriteAllText(Path.Combine(tableDir, "upload.png"), "x");
            File.Delete(Path.Combine(tableDir, "default_01.png"));
            bool called = false;
            // A reset makes the folder match DefaultContent exactly, removing the upload and
            // restoring the deleted default. The callback has already run when the call returns.
            NetManager.me.SetDefaultFiles(null, true, () => called = true);
            Assert.True(called);
            Assert.Equal(Directory.GetFiles(defaults).Select(Path.GetFileName), Directory.GetFiles(tableDir).Select(Path.GetFileName));
            File.WriteAllText(Path.Combine(tableDir, "upload.png"), "x");
            // "save" copies the folder back into DefaultContent, so the upload makes it nine
            // files.
            NetManager.me.SetDefaultFiles("save", true);
            Assert.Equal(9, Directory.GetFiles(defaults).Length);
            Assert.True(File.Exists(Path.Combine(defaults, "upload.png")));
        }
    }
}
