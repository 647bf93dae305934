/*
 * Once Host has ticked past the loading screen, the program must rest on the profile screen, with
 * the browser not yet shown.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void LoadingScreenGivesWayToTheProfileScreen()
    {
        using (Host host = new Host())
        {
            Assert.Null(host.m_game.m_uiLoading);
            Assert.True(host.m_game.m_uiUserName.m_visible);
            Assert.False(host.m_game.m_uiImageManager.m_visible);
        }
    }
}
