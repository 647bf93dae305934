/*
 * Covers the profile screen: typing a name, picking, deleting and loading saved profiles. Set-ups
 * call Prepare and then write settings.txt in the per-user folder. Host(true) leaves that file in
 * place, so the program reads it when it starts.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DXGameBase;
using Xunit;

/// <summary>
/// The profile screen.
/// </summary>
public class ProfileTests
{
    static readonly string s_settings = Path.Combine(Host.s_userFolder, "settings.txt");

    /// <summary>
    /// Two saved profiles as the program writes them, bob last: alice on colour 5, bob on colour 7.
    /// </summary>
    static void TwoProfiles()
    {
        // Prepare wipes the whole test root, so the settings file must be written after it.
        Host.Prepare();
        File.WriteAllLines(s_settings, new[] {
            "On On On On On Easy   0 5 0 0 50 50 alice",
            "On On On On On Easy   0 7 0 0 50 50 bob" });
    }

    [Fact]
    public void TypedNameConfirmedWithEnterBecomesTheUserAndOpensTheBrowser()
    {
        using (Host host = new Host())
        {
            UInterface ui = host.m_game.m_uiUserName;
            // With no saved profiles, the name box starts with the system user name.
            Assert.Equal(Environment.UserName, ui.GetControlText("username1"));

            // One Back per character empties the box.
            foreach (char c in Environment.UserName)
                host.Key(Keys.Back);
            foreach (Keys k in new[] { Keys.A, Keys.L, Keys.X, Keys.I, Keys.C, Keys.E, Keys.D7 })
                host.Key(k);
            // "alxice7": back over "ice7" to rub out the x, then on to the 7 and delete it
            foreach (Keys k in new[] { Keys.Left, Keys.Left, Keys.Left, Keys.Left, Keys.Back, Keys.Right, Keys.Right, Keys.Right, Keys.Delete })
                host.Key(k);
            Assert.Equal("alice", ui.GetControlText("username1"));

            host.Key(Keys.Return);

            // Once the name is confirmed, the profile interface is dropped entirely, not just
            // hidden.
            Assert.Null(host.m_game.m_uiUserName);
            Assert.Equal("alice", host.m_game.m_settings.m_lastUser);
            Assert.Contains("alice", host.m_game.m_settings.m_users.Keys);
            Assert.True(host.m_game.m_uiImageManager.m_visible);
            Assert.True(host.m_game.m_uiTitles[0].m_visible);
            Assert.True(host.m_game.m_music.Playing);
        }
    }

    [Fact]
    public void PickingAProfileSwitchesToItWithItsOwnSettings()
    {
        TwoProfiles();
        using (Host host = new Host(true))
        {
            UInterface ui = host.m_game.m_uiUserName;
            // The last line's user, bob, fills the name box, and the other saved profile, alice,
            // is listed first.
            Assert.Equal("bob", ui.GetControlText("username1"));
            Assert.Equal("alice", ui.GetControlText("users1"));

            // Clicking a listed profile switches to it and opens the browser without needing
            // Enter.
            host.Click(ui, "users1");

            Settings settings = host.m_game.m_settings;
            Assert.Equal("alice", settings.m_lastUser);
            Assert.Equal(5, settings.GetLastUser().m_colorSelected);
            Assert.Equal(7, settings.m_users["bob"].m_colorSelected);
            // alice's stored colour 5 shows as colorselect6, because the checkboxes count from 1.
            Assert.True(host.m_game.m_uiOptions.GetCheckboxState("colorselect6"));
            Assert.True(host.m_game.m_uiImageManager.m_visible);
        }
    }

    [Fact]
    public void ABadLineAfterTheDefaultProfileKeepsThatProfile()
    {
        Host.Prepare();
        // The second line is too short to be a profile. The first line's colour must still be
        // loaded, and the profile screen still shown.
        File.WriteAllLines(s_settings, new[] { "On On On On On Easy   0 5 0 0 50 50 user", "On On On" });
        using (Host host = new Host(true))
        {
            Assert.True(host.m_game.m_uiUserName.m_visible);
            Assert.Equal(5, host.m_game.m_settings.GetLastUser().m_colorSelected);
        }
    }

    [Fact]
    public void DeletedProfileIsGoneFromTheSettingsAfterCloseAndTheNextStartListsTheRest()
    {
        TwoProfiles();
        using (Host host = new Host(true))
        {
            UInterface ui = host.m_game.m_uiUserName;
            // usersdelete1 removes the first listed profile, alice, so bob moves up into users1.
            host.Click(ui, "usersdelete1");

            Assert.Equal("bob", ui.GetControlText("users1"));
            Assert.Null(ui.GetControlText("users2"));
        }

        // The file is read after Dispose, once closing has written the settings.
        Assert.DoesNotContain(File.ReadAllLines(s_settings), l => l.EndsWith(" alice"));

        using (Host host = new Host(true))
        {
            Assert.Equal("bob", host.m_game.m_uiUserName.GetControlText("users1"));
            Assert.Null(host.m_game.m_uiUserName.GetControlText("users2"));
            Assert.Equal("bob", host.m_game.m_uiUserName.GetControlText("username1"));
        }
    }
}
