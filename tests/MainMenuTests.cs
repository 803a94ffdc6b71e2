/*
 * Tests what the main menu does with each command, using Play to load it and send typed commands.
 * Play.MainMenu resets the engine and loads the first scene. Play.Do passes each command to
 * Program.Execute and fails the test if the command is not accepted. Starting Level 1 should
 * create its managers, start the timer, fill the HUD and lock the cursor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MainMenuTests
{
    [Fact]
    public void StartLoadsLevel1WithItsManagersAndHud()
    {
        Play.MainMenu();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

        Play.Do("start");

        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.NotNull(GameManager.Instance);
        Assert.NotNull(ScoreManager.Instance);
        Assert.True(LevelTimer.Instance.IsRunning());
        // The countdown starts at 180 seconds and shows as minutes and seconds.
        Assert.Equal("03:00", Scenes.TimerText.text);
        Assert.Equal("0", Scenes.TotalText.text);
        Assert.All(Scenes.Hearts, heart => Assert.Equal("heart_full", heart.sprite.name));
        Assert.Equal(1f, Scenes.Stamina.value);
        Assert.False(Scenes.GameOverPanel.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        // Two seconds of play remove two whole seconds from the display, giving 02:58.
        Play.Do("wait 2");
        Assert.Equal("02:58", Scenes.TimerText.text);
    }

    [Fact]
    public void ExitQuits()
    {
        Play.MainMenu();
        Play.Do("exit");
        Assert.True(EngineHost.QuitRequested);
        Assert.Contains("Игра закрыта", Play.Log);
    }

    [Fact]
    public void UnknownCommandsAreRefused()
    {
        Play.MainMenu();
        // Program.Execute is called directly because Play.Do would fail the test on a false
        // result. A non-numeric argument is refused just like an unknown word, and the scene stays
        // unchanged.
        Assert.False(Program.Execute("fly 1"));
        Assert.False(Program.Execute("move 0 one 1"));
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }
}
