/*
 * Tests the level countdown through LevelTimer and the HUD text it drives. Timer and TimerUI are
 * looked up again on every access. The tests check that running out of time ends in the
 * level-complete panel only while the rabbit lives. They also check that the warning fires once
 * and re-arms after AddTime, that the text colour changes at set thresholds, and that pause,
 * resume and reset work.
 */
using UnityEngine;
using Xunit;

public class TimerTests
{
    static LevelTimer Timer => LevelTimer.Instance;
    static TimerUI TimerUI => Object.FindFirstObjectByType<TimerUI>();

    [Fact]
    public void TheCountdownEndsInTheLevelCompletePanel()
    {
        Play.Level1();
        ScoreManager.Instance.AddBellyScore(100);
        // The score is banked so the panel has a known value of 100 to show.
        ScoreManager.Instance.BankBellyScore();
        // Out of the farmer's reach, at the far edge of the field.
        Play.Do("move 0 -1 3.5", "wait 126.5");
        Assert.Equal("00:50", Scenes.TimerText.text);
        Play.Do("wait 50");
        Assert.True(Timer.HasExpired());
        Assert.Equal("00:00", Scenes.TimerText.text);
        // When the timer expires, GameManager writes its completion line exactly once.
        Assert.Single(Play.Log, line => line == "[GameManager] Уровень завершён!");
        Assert.True(Scenes.HUD.activeSelf);
        // At expiry the HUD is still shown, but the cursor is already unlocked.
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        Play.Do("wait 1");
        // A second later the HUD is hidden and the level-complete panel shows the banked score.
        Assert.False(Scenes.HUD.activeSelf);
        Assert.True(Scenes.LevelCompletePanel.activeSelf);
        Assert.False(Scenes.GameOverPanel.activeSelf);
        Assert.Equal("Счёт: 100", Scenes.LevelCompleteScore.text);

        Vector3 at = Scenes.Player.transform.position;
        Play.Do("move 0 1 1", "dash", "wait 0.5");
        // After completion, movement and dash input no longer move the rabbit. It stays alive and
        // the music stops.
        Assert.Equal(at, Scenes.Player.transform.position);
        Assert.True(Scenes.Player.IsAlive());
        Assert.False(System.Array.Find(Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None), source => source.name == "Music").isPlaying);
    }

    [Fact]
    public void TheWarningFiresOnceAndAddTimeRearmsIt()
    {
        Play.Level1();
        Timer.levelDuration = 32f;
        // ResetTimer leaves the timer stopped, so StartTimer is needed to run it again.
        Timer.ResetTimer();
        Assert.False(Timer.IsRunning());
        Timer.StartTimer();
        Play.Do("wait 3");
        // After three seconds, 29 of the 32 remain, which is already inside the warning range.
        Assert.True(Timer.IsWarning());
        Assert.Single(Play.Log, line => line.StartsWith("[LevelTimer] ПРЕДУПРЕЖДЕНИЕ!"));
        AudioSource tick = Timer.GetComponent<AudioSource>();
        Assert.True(tick.isPlaying);
        Assert.Equal("tick", tick.clip.name);

        Timer.AddTime(10f);
        Assert.False(Timer.IsWarning());
        Play.Do("wait 9");
        // AddTime(10) lifts the clock to 39 and clears the warning. Nine seconds later it is back
        // at 30, and the warning fires a second time.
        Assert.Equal(2, Play.Log.FindAll(line => line.StartsWith("[LevelTimer] ПРЕДУПРЕЖДЕНИЕ!")).Count);
    }

    [Fact]
    public void TheTimerTextChangesColourAtItsThresholds()
    {
        Play.Level1();
        Play.Do("wait 0.5");
        // At 179.5 seconds left the text keeps its normal colour and scale.
        Assert.Equal(TimerUI.normalColor, Scenes.TimerText.color);
        Assert.Equal(1f, Scenes.TimerText.transform.localScale.x);

        Timer.AddTime(-130f);
        Play.Do("wait 0.5");
        // At about 49 seconds left the text turns the warning colour and grows in scale.
        Assert.Equal(TimerUI.warningColor, Scenes.TimerText.color);
        Assert.True(Scenes.TimerText.transform.localScale.x > 1f);

        Timer.AddTime(-40f);
        Play.Do("wait 0.5");
        // At about 9 seconds left it shows the critical colour.
        Assert.Equal(TimerUI.criticalColor, Scenes.TimerText.color);
    }

    [Fact]
    public void PauseResumeAndResetFromACaller()
    {
        Play.Level1();
        Play.Do("wait 2");
        Timer.PauseTimer();
        Play.Do("wait 3");
        // While paused, three seconds pass without changing the 178 seconds left.
        Assert.Equal("02:58", Timer.GetFormattedTime());
        Timer.ResumeTimer();
        Play.Do("wait 1");
        Assert.Equal("02:57", Timer.GetFormattedTime());
        Timer.ResetTimer();
        // Reset restores the full 03:00 on the HUD and leaves the timer stopped.
        Assert.Equal("03:00", Scenes.TimerText.text);
        Assert.False(Timer.IsRunning());
    }

    [Fact]
    public void ARabbitThatDiedGetsNoLevelComplete()
    {
        FarmerTests.Killed();
        Timer.ResumeTimer();
        // Starts from FarmerTests.Killed, then resumes the timer and removes 180 seconds so it has
        // expired within the 2-second wait.
        Timer.AddTime(-180f);
        Play.Do("wait 2");
        Assert.True(Timer.HasExpired());
        Assert.True(Scenes.GameOverPanel.activeSelf);
        Assert.False(Scenes.LevelCompletePanel.activeSelf);
        // Game Over stays on screen, and neither the panel nor the completion line appears.
        Assert.DoesNotContain("[GameManager] Уровень завершён!", Play.Log);
    }
}
