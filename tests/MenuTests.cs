/*
 * Boots the game scene and walks its menus by feeding keyboard player 0's UI actions through
 * InputDevice, then checks the current menu and which button is selected, by name. As the step
 * counts show, the main menu's buttons run Start, Options, Credits, Quit, one Down apart.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>The boot, the splash, the main menu and the menu stack.</summary>
public class MenuTests : GameTest
{
    static GameObject Selected => UI.eventSystem.currentSelectedGameObject;

    static UIMenuBase.MenuType Current => UI.GetCurrentMenu().MenuID;

    /// <summary>Presses an action of keyboard player 0 now and lets the game see it.</summary>
    static void Press(string action, float seconds = 0.5f)
    {
        InputDevice.Press(0, action, Now + 0.05f);
        Run(seconds);
    }

    /// <summary>
    /// UIVertical is held at -1 for 0.1 seconds, which the tests count as one step, then 0.5
    /// seconds let the selection settle.
    /// </summary>
    static void Down()
    {
        InputDevice.Axis(0, "UIVertical", -1f, Now + 0.05f, 0.1f);
        Run(0.5f);
    }

    [Fact]
    public void BootShowsSplashThenAnyButtonReachesMainMenu()
    {
        // Two seconds cover the boot up to the splash.
        Run(2f);
        Assert.Equal(UIMenuBase.MenuType.Splash, Current);

        Press("UISubmit", 1.5f);

        Assert.Equal(UIMenuBase.MenuType.Main, Current);
        Assert.Equal("Start", Selected.name);
    }

    [Fact]
    public void MainMenuStartOpensLobby()
    {
        Run(2f);
        Press("UISubmit", 1.5f);
        Press("UISubmit", 1f);

        Assert.Equal(UIMenuBase.MenuType.Lobby, Current);
    }

    [Fact]
    public void PoppingReturnsToMenuBelowWithItsSelection()
    {
        Run(2f);
        Press("UISubmit", 1.5f);
        Down();
        Down();
        Assert.Equal("Credits", Selected.name);

        Press("UISubmit", 1f);
        Assert.Equal(UIMenuBase.MenuType.Credits, Current);

        // Cancel pops Credits; the main menu comes back with Credits still selected, not reset to
        // Start.
        Press("UICancel", 1f);
        Assert.Equal(UIMenuBase.MenuType.Main, Current);
        Assert.Equal("Credits", Selected.name);
    }

    [Fact]
    public void OverlayClosesWithoutPoppingTheStack()
    {
        Run(2f);
        Press("UISubmit", 1.5f);
        UIMenuBase alert = UI.GetMenu(UIMenuBase.MenuType.Alert);

        UI.AddOverlayMenu(alert);
        Assert.Equal(UIMenuBase.MenuType.Alert, Current);
        // Closing the overlay removes it without popping: Main stays on the stack and its
        // selection returns to Start.
        alert.UIResponse_Close();

        Assert.False(UI.IsOverlayMenu(alert));
        Assert.Equal(UIMenuBase.MenuType.Main, Current);
        Assert.True(UI.IsMenu(UI.GetMenu(UIMenuBase.MenuType.Main)));
        Assert.Equal("Start", Selected.name);
    }

    [Fact]
    public void MainMenuNavigatesWithItsLastButtonHidden()
    {
        Run(2f);
        Press("UISubmit", 1.5f);
        var main = (UIMenuMain)UI.GetCurrentMenu();

        // A build without Quit: the last of the buttons that scale in is hidden.
        main.delayedTransforms[main.delayedTransforms.Length - 1].gameObject.SetActive(false);
        main.Init();
        Run(1.5f);

        Assert.True(UI.eventSystem.sendNavigationEvents);
        Down();
        Assert.Equal("Options", Selected.name);
    }

    [Fact]
    public void QuitEndsTheRun()
    {
        Run(2f);
        Press("UISubmit", 1.5f);
        for (int i = 0; i < 3; i++)
        {
            Down();
        }
        Assert.Equal("Quit", Selected.name);

        Press("UISubmit", 0.5f);

        // Quit is observed through Engine.quitRequested.
        Assert.True(Engine.quitRequested);
    }
}
