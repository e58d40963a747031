using System;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>
/// One test a job of the game, from the start, as a player runs it.
/// </summary>
public class JobTests
{
    [Fact]
    public void SignInRegistersANewPlayerAndSendsAKnownOneToTheMenu()
    {
        string facebookId = Guid.NewGuid().ToString("N");
        Start(facebookId, "Ann");
        Assert.Equal("1000000000001", Util.GetPreference(Constants.IN_MOBI_320_50));
        Run("call LogInScene.LogIn");
        Assert.True(Until(() => Scene == Constants.WELCOME_SCENE));
        Assert.Equal("Ann", Util.GetUserDetails().customer_first_name);

        Run("call WelcomeScene.GoToMenu");
        Assert.True(Until(() => Scene == Constants.MENU_SCENE));
        Run("call MenuPanel.Logout");
        Assert.True(Until(() => Scene == Constants.LOGIN_SCENE));
        Run("call LogInScene.LogIn");
        Assert.True(Until(() => Scene == Constants.MENU_SCENE));

        Restart();
        Assert.True(Until(() => Scene == Constants.MENU_SCENE));
    }
}
