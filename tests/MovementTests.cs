/*
 * Checks movement in Level 1 by sending Play commands and stepping engine frames. Rabbit and
 * VerticalSpeed read the player's transform and Rigidbody on every access, so each assertion sees
 * the current state. The tests cover stick movement with collisions, slowing down when full, jump
 * height, coyote time and buffered presses, dash cost and the stamina bar, and camera orbit.
 */
using UnityEngine;
using Xunit;

public class MovementTests
{
    static Vector3 Rabbit => Scenes.Player.transform.position;
    static float VerticalSpeed => Scenes.Player.GetComponent<Rigidbody>().linearVelocity.y;

    /// <summary>Runs frames until the rabbit is back on the ground; the highest point it reached.</summary>
    static float Peak()
    {
        float peak = Rabbit.y;
        // Always steps a fixed 120 frames, not until landing. The ground-height check after a jump
        // depends on the rabbit having landed within those frames.
        for (int frame = 0; frame < 120; frame++)
        {
            EngineHost.Frame();
            peak = Mathf.Max(peak, Rabbit.y);
        }
        return peak;
    }

    [Fact]
    public void TheStickMovesTheRabbitAlongTheCameraUntilTheRock()
    {
        Play.Level1();
        Play.Do("move 0 1 1");
        // One second of full forward stick carries the rabbit to about z 8. It stays on x 0 at its
        // resting height of 0.5.
        Assert.InRange(Rabbit.z, 7.5f, 8.2f);
        Assert.InRange(Rabbit.x, -0.05f, 0.05f);
        Assert.InRange(Rabbit.y, 0.49f, 0.51f);

        // The rock's near face is at z 12, the rabbit's radius 0.4.
        Play.Do("move 0 1 1");
        // Another second would pass z 15, but the collision stops it at 12 − 0.4 = 11.6.
        Assert.Equal(11.6f, Rabbit.z, 2);

        Play.Do("move 1 0 0.5");
        Assert.InRange(Rabbit.x, 3.5f, 4.2f);
        // Moving along +x also turns the rabbit to face that way, a yaw near 90 degrees.
        Assert.InRange(Scenes.Player.transform.eulerAngles.y, 80f, 100f);
    }

    [Fact]
    public void TheRabbitSlowsAsItFills()
    {
        Play.Level1();
        Scenes.Player.saturation = 1f;
        Play.Do("move 0 1 1");
        // When fully sated, the same one-second push covers only about 2.2 to 2.5 units instead of
        // about 8.
        Assert.InRange(Rabbit.z, 2.2f, 2.5f);
    }

    [Fact]
    public void JumpLiftsAndLandsAndHoldingGoesHigher()
    {
        Play.Level1();
        Play.Do("jump");
        // Pressing jump squashes the model vertically straight away.
        Assert.True(Scenes.Model.localScale.y < 1f);
        float tap = Peak();
        Assert.InRange(tap, 0.7f, 2f);
        Assert.Equal(0.5f, Rabbit.y, 2);

        // Holding jump for half a second must peak more than a unit above a tap.
        Play.Do("jump 0.5");
        Assert.True(Peak() > tap + 1f);
    }

    [Fact]
    public void JumpOnlyFromTheGroundWithCoyoteTimeAndABufferedPress()
    {
        Play.Level1();
        // Coyote time: just off the ground a press still jumps...
        Scenes.Player.transform.position += Vector3.up * 0.5f;
        Play.Do("wait 0.05", "jump");
        // Raised 0.5 and given 0.05 s to fall, the rabbit is still within coyote time, so the
        // press gives a jump speed above 2.
        Assert.True(VerticalSpeed > 2f);
        Peak();

        // ...but not once it has passed.
        Scenes.Player.transform.position += Vector3.up * 2f;
        Play.Do("wait 0.3", "jump");
        // From 2 units up, 0.3 s later, coyote time is over, so the press is ignored and the
        // rabbit keeps falling.
        Assert.True(VerticalSpeed < 0f);
        Peak();

        // A press a moment before landing is kept and jumps on landing.
        Play.Do("jump 0.3");
        while (VerticalSpeed > -4f) EngineHost.Frame();
        while (Rabbit.y > 0.6f) EngineHost.Frame();
        // The rabbit is falling faster than 4 and is below 0.6 but still airborne when this press
        // lands. If it is above 0.6 and rising 0.1 s later, the buffered press jumped on landing.
        Play.Do("jump");
        Play.Do("wait 0.1");
        Assert.True(Rabbit.y > 0.6f && VerticalSpeed > 0f);
    }

    [Fact]
    public void DashCostsStaminaWhichTheBarShowsAndRefills()
    {
        Play.Level1();
        Play.Do("wait 2");
        CanvasGroup bar = Scenes.Stamina.GetComponent<CanvasGroup>();
        // With full stamina the bar is hidden, at alpha 0.
        Assert.Equal(0f, bar.alpha);
        Color full = Scenes.Stamina.fillRect.GetComponent<UnityEngine.UI.Image>().color;

        Play.Do("dash", "wait 0.3");
        // A dash covers about 3 units in 0.3 s.
        Assert.InRange(Rabbit.z, 2.8f, 3.4f);
        // The dash sound plays on from the press, not restarted each frame of the dash.
        AudioSource sound = Scenes.Player.GetComponent<AudioSource>();
        Assert.Equal("Dash", sound.clip.name);
        Assert.True(sound.time > 0.3f);
        Assert.Equal(1f, bar.alpha);
        // A dash costs about 30 stamina. The bar then becomes visible and its fill changes colour.
        Assert.InRange(Scenes.Player.GetCurrentStamina(), 70f, 72f);
        Assert.NotEqual(full, Scenes.Stamina.fillRect.GetComponent<UnityEngine.UI.Image>().color);

        Play.Do("wait 1");
        // Stamina refills at roughly 15 a second, and the bar's value follows it.
        Assert.InRange(Scenes.Player.GetCurrentStamina(), 85f, 89f);
        Assert.InRange(Scenes.Stamina.value, 0.8f, 0.9f);

        // Once full again for a while, the bar fades back out to alpha 0.
        Play.Do("wait 1.5", "wait 1.5");
        Assert.Equal(0f, bar.alpha);
    }

    [Fact]
    public void ASidewaysDashStretchesTheModelSideways()
    {
        Play.Level1();
        Play.Do("dash 1 0");
        // A sideways dash stretches the model along x and squashes it along y.
        Assert.True(Scenes.Model.localScale.x > 1.1f);
        Assert.True(Scenes.Model.localScale.y < 1f);
    }

    [Fact]
    public void AFourthDashInARowIsRefused()
    {
        Play.Level1();
        // Three dashes with only a quarter second between them leave less than 30 stamina.
        Play.Do("dash", "wait 0.25", "dash", "wait 0.25", "dash", "wait 0.25");
        float z = Rabbit.z;
        Play.Do("dash", "wait 0.25");
        // The fourth dash leaves z unchanged to two decimals.
        Assert.Equal(z, Rabbit.z, 2);
        Assert.True(Scenes.Player.GetCurrentStamina() < 30f);
    }

    [Fact]
    public void TheMouseOrbitsTheCameraWithinThePitchLimits()
    {
        Play.Level1();
        Transform camera = Camera.main.transform;
        // One second of horizontal mouse input turns the camera's yaw to 50 degrees.
        Play.Do("look 100 0", "wait 1");
        Assert.Equal(50f, camera.eulerAngles.y, 1);
        Vector3 behind = camera.position - Rabbit;
        // The camera sits behind the rabbit, so its offset points at 50 − 180 = −130 degrees.
        Assert.Equal(-130f, Mathf.Atan2(behind.x, behind.z) * Mathf.Rad2Deg, 0);

        Play.Do("move 0 1 1");
        // Forward stick now follows the camera, moving the rabbit along 50 degrees.
        Assert.Equal(50f, Mathf.Atan2(Rabbit.x, Rabbit.z) * Mathf.Rad2Deg, 0);

        Play.Do("look 0 -1000", "wait 1");
        // A large downward look is clamped at a pitch of 85 degrees.
        Assert.Equal(85f, camera.eulerAngles.x, 1);
    }
}
