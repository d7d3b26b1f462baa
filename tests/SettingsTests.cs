/*
 * Checks the settings panel through Program.HandleInput lines. The panel shows this machine's host
 * name, an IPv4 address and the client's name and status. The test then edits the room name,
 * closes the panel and quits, and checks that the saved name is still there after the host is
 * reset.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// Table.Find also searches inactive objects; if no object has the name, .text throws.
    /// </summary>
    static string Shown(string name) { return Table.Find<Text>(name).text; }

    [Fact]
    public void PanelEditsAndKeepsTheNameClosesAndQuits()
    {
        using (Table table = new Table())
        {
            Host.LoadScene(1);
            table.Run(0.2f);
            ClientConnectInfo.instance.ShowConnection("Ann");
            Program.HandleInput("click SettingBtn");
            table.Run(0.2f);
            Assert.Equal(System.Net.Dns.GetHostName(), Shown("SelfNameText"));
            // Checked only against a four-number dotted pattern.
            Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", Shown("SelfIp"));
            Assert.Equal("Ann", Shown("PanelClientName"));
            Assert.Equal("client_ok", Table.Find<Image>("ClientIcon").sprite.name);
            ClientConnectInfo.instance.ChangeStatus(true);
            Assert.Equal("client_lost", Table.Find<Image>("ClientIcon").sprite.name);

            // The second EditBtn saves Room 2. Room 3 is typed after editing again, but CloseBtn
            // drops it.
            foreach (string line in new[] { "click EditBtn", "type SelfNameInput Room 2", "click EditBtn", "click EditBtn", "type SelfNameInput Room 3", "click CloseBtn" })
            {
                Program.HandleInput(line);
                table.Run(0.1f);
            }
            Assert.Equal("Room 2", Shown("SelfName"));
            Assert.Equal("Room 2", Shown("SelfNameText"));
            Assert.False(Table.Find<InputField>("SelfNameInput").enabled);
            Assert.Equal("edit", Table.Find<Button>("EditBtn").image.sprite.name);

            Program.HandleInput("click SettingBtn");
            Program.HandleInput("click EditBtn");
            Assert.True(Table.Find<InputField>("SelfNameInput").enabled);
            Program.HandleInput("click QuitBtn");
            Assert.True(Host.quitRequested);

            // The reset and reload start the scene afresh, so Room 2 must have outlived it.
            Host.Reset();
            Scenes.Register();
            Host.LoadScene(1);
            Assert.Equal("Room 2", Shown("SelfName"));
        }
    }
}
