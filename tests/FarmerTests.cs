/*
 * Checks the farmer enemy's reactions and the rabbit's damage, death and end-panel flow in Level1,
 * driving the game through Play command strings and EngineHost frames. Results are read from
 * Play.Log lines, health, heart sprites, audio sources, the aim marker and panel states. Exposed
 * and Killed build the shared starting states, and Until runs frames until a log line appears and
 * then asserts it. Every test begins with Play.Level1, by way of those helpers or directly.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class FarmerTests
{
    /// <summary>
    /// Read afresh from Scenes on each use, so after a restart it gives the new scene's objects.
    /// </summary>
    static PlayerController Player => Scenes.Player;
    static Vector3 Farmer => Scenes.Farmer.transform.position;

    /// <summary>After the warm-up, the rabbit runs out from behind the rock into the farmer's sight and dashes.</summary>
    static void Exposed()
    {
        Play.Level1();
        Play.Do("wait 2.5", "move 0.6 0.8 1.25", "dash");
    }

    /// <summary>Runs frames until the log has the line (at most the given seconds).</summary>
    static void Until(string line, float seconds = 10f)
    {
        // Stops as soon as the line is logged, so a short time limit still passes if the line
        // comes early; the Assert afterwards turns a timeout into a test failure.
        for (float t = 0; t < seconds && !Play.Log.Contains(line); t += EngineHost.FrameTime) EngineHost.Frame();
        Assert.Contains(line, Play.Log);
    }

    [Fact]
    public void AStillRabbitIsTrackedLockedAndHit()
    {
        Exposed();
        Until("<color=yellow>LOCK!</color>");
        // Taken after the lock but before the hit, so the knockback check below can compare
        // against it.
        float before = Vector3.Distance(Player.transform.position, Farmer);
        // The hit must not have landed yet at lock time, and must then land within 0.5 seconds.
        Assert.DoesNotContain("<color=red>ПОПАДАНИЕ!</color>", Play.Log);
        Until("<color=red>ПОПАДАНИЕ!</color>", 0.5f);
        // Health drops from 3 to 2, and the last heart (index 2) empties while the one before
        // stays full.
        Assert.Equal(2, Player.GetCurrentHealth());
        Assert.Equal("heart_empty", Scenes.Hearts[2].sprite.name);
        Assert.Equal("heart_full", Scenes.Hearts[1].sprite.name);
        Play.Do("wait 0.2");
        // Knocked back away from the farmer, not only up.
        Assert.True(Vector3.Distance(Player.transform.position, Farmer) > before + 1f);
        // At least one of the farmer's audio sources must have played this clip as its last
        // one-shot.
        Assert.Contains(Scenes.Farmer.GetComponentsInChildren<AudioSource>(), source => source.lastOneShot?.name == "farmer_DamageRabbit");

        // Invincible for a moment: blinking, and a second hit does nothing.
        Renderer model = Scenes.Model.GetComponent<Renderer>();
        bool blinked = false;
        // The frame advances after each check, so 10 frames are sampled; one frame with the
        // renderer off is enough.
        for (int frame = 0; frame < 10; frame++, EngineHost.Frame()) blinked |= !model.enabled;
        Assert.True(blinked);
        // Health stays at 2 because the first hit's invincibility is still running.
        Player.TakeDamage(1, Farmer);
        Assert.Equal(2, Player.GetCurrentHealth());
        Play.Do("wait 1.5");
        // By 1.5 seconds later the invincibility is over and the model is shown again.
        Assert.True(model.enabled);
    }

    [Fact]
    public void LeavingTheLockedRingDodgesTheShot()
    {
        Exposed();
        Until("<color=yellow>LOCK!</color>");
        // A second dash after the lock moves the rabbit out of the ring, so the green log line
        // must appear within 1 second and health stays at 3.
        Play.Do("dash");
        Until("<color=green>УВОРОТ!</color>", 1f);
        Assert.DoesNotContain("<color=red>ПОПАДАНИЕ!</color>", Play.Log);
        Assert.Equal(3, Player.GetCurrentHealth());
    }

    [Fact]
    public void OutOfSightTheFarmerSearchesThenGivesUpAndPatrols()
    {
        Exposed();
        // Behind the rock.
        Play.Do("move -1 0 1");
        // Index 1 depends on the order of the farmer's child audio sources; this one is expected
        // to carry the searching loop.
        AudioSource loop = Scenes.Farmer.GetComponentsInChildren<AudioSource>()[1];
        Play.Do("wait 1");
        Assert.True(loop.isPlaying);
        Assert.Equal("farmer_Searching", loop.clip.name);
        // The search must end within 6 seconds, after which the loop is stopped and no lock has
        // ever happened.
        Until("Поиск окончен. Переход в патруль.", 6f);
        Assert.False(loop.isPlaying);
        Assert.DoesNotContain("<color=yellow>LOCK!</color>", Play.Log);
    }

    [Fact]
    public void NoiseIsIgnoredDuringTheWarmUp()
    {
        Play.Level1();
        // Recorded before the dash, so the check below shows the marker stayed near its start
        // instead of moving to the noise.
        Vector3 marker = Scenes.AimMarker.position;
        Play.Do("dash", "wait 0.3");
        Assert.True(Vector3.Distance(Scenes.AimMarker.position, Player.transform.position) > 10f);
        Assert.True(Vector3.Distance(Scenes.AimMarker.position, marker) < 3f);
    }

    [Fact]
    public void NoiseIsIgnoredWhileShooting()
    {
        Exposed();
        Until("<color=yellow>LOCK!</color>");
        Vector3 locked = Scenes.AimMarker.position;
        // A noise far to the side, raised straight through the player's event while the farmer is
        // locked on.
        Player.onNoise.Invoke(new Vector3(-10, 0, 0));
        Play.Do("wait 0.2");
        // Exact equality: the aim marker must not move at all during the shot.
        Assert.Equal(locked, Scenes.AimMarker.position);
    }

    [Fact]
    public void AFatRabbitLosesFatInsteadOfAHeart()
    {
        Play.Level1();
        // 200 belly points and 0.5 saturation make the rabbit fat, so the hit costs 100 belly
        // points, clears saturation and resets scale to 1, while the heart count stays at 3.
        ScoreManager.Instance.AddBellyScore(200);
        Player.AddSaturation(0.5f);
        Play.Do("wait 0.5");
        float speed = Player.baseSpeed;
        Player.TakeDamage(1, Farmer);
        Assert.Equal(3, Player.GetCurrentHealth());
        Assert.Equal(100, ScoreManager.Instance.GetBellyScore());
        Assert.Equal(0f, Player.saturation);
        Assert.Equal(1f, Player.transform.localScale.x);
        // The loss gives a temporary speed boost that has worn off 1.1 seconds later.
        Assert.Equal(speed * Player.fatShieldSpeedBoost, Player.baseSpeed);
        Play.Do("wait 1.1");
        Assert.Equal(speed, Player.baseSpeed);
    }

    [Fact]
    public void HealingStopsAtMaxHealth()
    {
        Play.Level1();
        Player.TakeDamage(1);
        // Healing 5 after 1 damage is capped at maxHealth.
        Player.Heal(5);
        Assert.Equal(Player.maxHealth, Player.GetCurrentHealth());
    }

    /// <summary>Three hits, each after the invincibility of the one before.</summary>
    internal static void Killed()
    {
        Play.Level1();
        ScoreManager.Instance.AddBellyScore(100);
        ScoreManager.Instance.BankBellyScore();
        ScoreManager.Instance.AddBellyScore(50);
        for (int hit = 0; hit < 3; hit++)
        {
            Player.TakeDamage(1, Farmer);
            Play.Do("wait 2");
        }
    }

    [Fact]
    public void DeathEndsInTheGameOverPanelWithTheBankedScore()
    {
        Killed();
        Assert.False(Player.IsAlive());
        // The unbanked 50 points are lost on death, while the timer stops and the cursor is
        // unlocked.
        Assert.Equal(0, ScoreManager.Instance.GetBellyScore());
        Assert.False(LevelTimer.Instance.IsRunning());
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        // Right after death the HUD is still up; it gives way to the game over panel a second
        // later.
        Assert.True(Scenes.HUD.activeSelf);
        Assert.True(Scenes.Model.GetComponent<Animator>().GetBool("Die"));

        Play.Do("wait 1");
        Assert.False(Scenes.HUD.activeSelf);
        Assert.True(Scenes.GameOverPanel.activeSelf);
        Assert.False(Scenes.LevelCompletePanel.activeSelf);
        // The panel shows only the banked 100.
        Assert.Equal("Счёт: 100", Scenes.GameOverScore.text);

        // A hit after death must not log a second death line.
        Player.TakeDamage(1, Farmer);
        Assert.Single(Play.Log, line => line.StartsWith("Player DIED!"));
    }

    [Fact]
    public void TheEndPanelRestartsTheLevelOrGoesBackToTheMenu()
    {
        Killed();
        Play.Do("wait 1");
        GameManager oldManager = GameManager.Instance;
        Play.Do("restart");
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
        // Unity's overloaded == makes a destroyed manager compare equal to null, so the old
        // scene's manager is gone after the restart.
        Assert.True(oldManager == null);
        // The singletons must point at the reloaded scene's objects and not at stale ones.
        Assert.Same(Object.FindFirstObjectByType<GameManager>(), GameManager.Instance);
        Assert.Same(Object.FindFirstObjectByType<ScoreManager>(), ScoreManager.Instance);
        // Timer, total, hearts and health all show fresh-level values.
        Assert.Equal("03:00", Scenes.TimerText.text);
        Assert.Equal("0", Scenes.TotalText.text);
        Assert.All(Scenes.Hearts, heart => Assert.Equal("heart_full", heart.sprite.name));
        Assert.True(Player.IsAlive());

        Killed();
        // The second round goes through the menu and back, after which the level timer must be
        // running again.
        Play.Do("wait 1", "menu");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Play.Do("start");
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
        Assert.True(LevelTimer.Instance.IsRunning());
    }
}
