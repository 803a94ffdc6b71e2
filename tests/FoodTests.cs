using System.Linq;
using UnityEngine;
using Xunit;

public class FoodTests
{
    static PlayerController Player => Scenes.Player;
    /// <summary>
    /// Found again on each access, so a destroyed or reloaded spawner is never held.
    /// </summary>
    static FoodSpawner Spawner => Object.FindFirstObjectByType<FoodSpawner>();
    /// <summary>
    /// A fresh array on each access, so counts reflect spawns and destroys up to that moment.
    /// </summary>
    static EdibleObject[] Food => Object.FindObjectsByType<EdibleObject>(FindObjectsSortMode.None);
    static int Interactable => LayerMask.NameToLayer("Interactable");

    /// <summary>Level1 with the spawner stopped and one carrot from its prefab 3 units ahead of the rabbit.</summary>
    static EdibleObject CarrotAhead()
    {
        Play.Level1();
        // A maximum of 0 stops further spawns, so the test controls all the food that exists.
        Spawner.maxFoodCount = 0;
        foreach (EdibleObject food in Food) Object.Destroy(food.gameObject);
        GameObject carrot = Object.Instantiate(Spawner.foodPrefabs[0], new Vector3(0, 0.5f, 3), Quaternion.identity);
        // One frame is run before the carrot is returned, so the destroys and the new instance
        // have taken effect.
        EngineHost.Frame();
        return carrot.GetComponent<EdibleObject>();
    }

    [Fact]
    public void TheSpawnerKeepsFoodOnTheGroundInsideItsAreaUpToTheMaximum()
    {
        Play.Level1();
        // Level1 starts with one piece of food, has 3 after 4.1 seconds and reaches the maximum
        // after 10 more.
        Assert.Single(Food);
        Play.Do("wait 4.1");
        Assert.Equal(3, Food.Length);
        Play.Do("wait 10");
        Assert.Equal(Spawner.maxFoodCount, Food.Length);
        Bounds area = Spawner.spawnArea.bounds;
        Assert.All(Food, food =>
        {
            Vector3 at = food.transform.position;
            // Each piece sits at height 0.5 to 3 decimals and inside the spawn area's x and z
            // range.
            Assert.Equal(0.5f, at.y, 3);
            Assert.InRange(at.x, area.min.x, area.max.x);
            Assert.InRange(at.z, area.min.z, area.max.z);
            Assert.Equal("Food", food.tag);
        });
    }

    [Fact]
    public void NoFoodIsSpawnedOnTheRock()
    {
        Play.Level1();
        int before = Food.Length;
        // The spawn area is moved onto the rock as a 3 by 1 by 3 box, so any spawn there would
        // raise the count within 6 seconds.
        Spawner.spawnArea.transform.position = new Vector3(0, 0.5f, 14);
        Spawner.spawnArea.size = new Vector3(3, 1, 3);
        Play.Do("wait 6");
        Assert.Equal(before, Food.Length);
    }

    [Fact]
    public void EatingFillsTheIndicatorThenGrowsScoresHealsAndMakesANoise()
    {
        EdibleObject carrot = CarrotAhead();
        Play.Do("wait 2");
        // Health goes down to 2 first, so the later check can show that eating heals.
        Player.TakeDamage(1);
        Play.Do("wait 1.6", "move 0 1 0.375");
        // Standing on the carrot puts it on the Interactable layer.
        Assert.Equal(Interactable, carrot.gameObject.layer);

        // Eating for 1 second is not enough: the carrot is still there, and after a short press
        // the indicator is back at 0.
        Play.Do("eat 1");
        Assert.True(carrot != null);
        Play.Do("eat 0.3");
        Assert.Equal(0f, Scenes.EatIndicator.GetComponent<UnityEngine.UI.Image>().fillAmount);

        UnityEngine.InputSystem.InputDevices.Press("<Keyboard>/e");
        Play.Do("wait 0.75");
        // Holding E for 0.75 seconds fills the indicator to about half, so a full eat takes about
        // 1.5 seconds.
        Assert.InRange(Scenes.EatIndicator.GetComponent<UnityEngine.UI.Image>().fillAmount, 0.45f, 0.55f);
        Play.Do("wait 0.8");
        Assert.True(carrot == null);
        Assert.Equal("(+100)", Scenes.BellyText.text);
        // One carrot gives 100 belly points, 0.25 saturation and 1 health, and hides the
        // indicator.
        Assert.Equal(0.25f, Player.saturation);
        Assert.Equal(3, Player.GetCurrentHealth());
        Assert.False(Scenes.EatIndicator.activeSelf);
        // The growth is still under way at this point; half a second after release it reaches
        // scale 1.125, with mass 2 and a capsule radius of 0.4 × 1.125.
        Assert.True(Player.transform.localScale.x < 1.125f);
        UnityEngine.InputSystem.InputDevices.Release("<Keyboard>/e");
        Play.Do("wait 0.5");
        Assert.Equal(1.125f, Player.transform.localScale.x, 3);
        Assert.Equal(2f, Player.GetComponent<Rigidbody>().mass, 3);
        Assert.Equal(0.4f * 1.125f, Player.GetComponent<CapsuleCollider>().radius, 3);
        // Eating makes a noise, so the aim marker ends up within 1 unit of the rabbit.
        Assert.InRange(Vector3.Distance(Scenes.AimMarker.position, Player.transform.position), 0f, 1f);
    }

    [Fact]
    public void WalkingOffTheFoodRestoresItsLayerAndHidesTheIndicator()
    {
        EdibleObject carrot = CarrotAhead();
        Play.Do("move 0 1 0.375", "eat 0.5", "move 1 0 0.5");
        // Leaving the carrot sets it back to layer 0 and hides the indicator without scoring
        // anything.
        Assert.Equal(0, carrot.gameObject.layer);
        Assert.False(Scenes.EatIndicator.activeSelf);
        Assert.Equal(0, ScoreManager.Instance.GetBellyScore());
    }

    [Fact]
    public void EatingStartsOnlyOnTheGround()
    {
        CarrotAhead();
        Play.Do("move 0 1 0.375", "jump");
        Animator animator = Scenes.Model.GetComponent<Animator>();
        // Pressed in mid-jump, E does not start eating, but the held key starts it once the rabbit
        // has landed, within 1 second.
        UnityEngine.InputSystem.InputDevices.Press("<Keyboard>/e");
        Play.Do("wait 0.1");
        Assert.False(animator.GetBool("IsEating"));
        Play.Do("wait 1");
        Assert.True(animator.GetBool("IsEating"));
    }

    [Fact]
    public void TheChestBanksTheBellyAndMakesTheRabbitThin()
    {
        CarrotAhead();
        // After eating the carrot, the rabbit walks to the chest, which banks 100 points, hides
        // the belly text, clears saturation and resets the scale to 1.
        Play.Do("move 0 1 0.375", "eat 2", "move -0.95 -0.25 2");
        Assert.Equal("100", Scenes.TotalText.text);
        Assert.False(Scenes.BellyText.gameObject.activeSelf);
        Assert.Equal(0f, Player.saturation);
        Assert.Equal(1f, Player.transform.localScale.x);
        Assert.Contains("[ScoreManager] БАНКИНГ! +100. Total: 100", Play.Log);
    }

    [Fact]
    public void AnEmptyBellyBanksNothing()
    {
        Play.Level1();
        Play.Do("move -1 0 1.5");
        Assert.Equal(0, ScoreManager.Instance.GetTotalScore());
        // With an empty belly the chest logs neither banking nor a saturation reset.
        Assert.DoesNotContain(Play.Log, line => line.Contains("БАНКИНГ") || line.Contains("Сытость сброшена"));
    }

    [Fact]
    public void TheScoreHudShowsTheBellyAndFlashesRedOnALoss()
    {
        Play.Level1();
        ScoreUI hud = Object.FindFirstObjectByType<ScoreUI>();
        ScoreManager.Instance.AddBellyScore(100);
        Assert.True(Scenes.BellyText.gameObject.activeSelf);
        Assert.Equal("(+100)", Scenes.BellyText.text);

        // A loss updates the belly text and turns it the loss color, which goes back to the belly
        // color after 1.1 seconds.
        ScoreManager.Instance.RemoveBellyScore(40);
        Assert.Equal("(+60)", Scenes.BellyText.text);
        Assert.Equal(hud.lostScoreColor, Scenes.BellyText.color);
        Play.Do("wait 1.1");
        Assert.Equal(hud.bellyScoreColor, Scenes.BellyText.color);

        // Banking moves the 60 points to the total and hides the belly text.
        ScoreManager.Instance.BankBellyScore();
        Assert.Equal("60", Scenes.TotalText.text);
        Assert.False(Scenes.BellyText.gameObject.activeSelf);
    }

    [Fact]
    public void TheWaypointPointsToTheChestWhileTheBellyHoldsPoints()
    {
        Play.Level1();
        Play.Do("wait 0.1");
        // With an empty belly neither the arrow nor the icon is shown.
        Assert.False(Scenes.Arrow.activeSelf || Scenes.Icon.activeSelf);

        ScoreManager.Instance.AddBellyScore(100);
        Play.Do("wait 0.1");
        Assert.True(Scenes.Arrow.activeSelf);
        // With the chest off screen, the arrow is shown at x 50 to one decimal and turned between
        // 45 and 135 degrees.
        Assert.Equal(50f, Scenes.Arrow.transform.position.x, 1);
        Assert.InRange(Scenes.Arrow.transform.localEulerAngles.z, 45f, 135f);

        // After turning toward the chest, the icon replaces the arrow and sits at the chest's
        // screen x, which must fall inside the screen.
        Play.Do("look -150 0", "wait 1");
        Assert.False(Scenes.Arrow.activeSelf);
        Assert.True(Scenes.Icon.activeSelf);
        Vector3 onScreen = Camera.main.WorldToScreenPoint(Scenes.Chest.transform.position);
        Assert.Equal(onScreen.x, Scenes.Icon.transform.position.x, 1);
        Assert.InRange(onScreen.x, 0f, Screen.width);
    }
}
