using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the two scenes hold, built in code with the inspector values and references a scene file would
/// give: MainMenu (build index 0) and Level1 (1).
/// </summary>
public static class Scenes
{
    public const int GroundLayer = 3, ObstacleLayer = 8, PlayerLayer = 9;

    // Level1's objects, for the host's screen and the tests.
    public static PlayerController Player;
    public static Farmer Farmer;
    public static GameObject Chest, HUD, GameOverPanel, LevelCompletePanel, EatIndicator, Arrow, Icon;
    public static TextMeshProUGUI TimerText, TotalText, BellyText, GameOverScore, LevelCompleteScore;
    public static Image[] Hearts;
    public static Slider Stamina;
    public static Transform AimMarker, Model;

    public static void Register()
    {
        EngineHost.RegisterScene("MainMenu", BuildMainMenu);
        EngineHost.RegisterScene("Level1", BuildLevel1);
    }

    static void BuildMainMenu()
    {
        new GameObject("Menu", typeof(LoadSceneManager));
    }

    /// <summary>Sets a private [SerializeField] field, as the inspector does.</summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    static AudioClip Sound(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    static GameObject Box(string name, Vector3 position, Vector3 size, int layer, bool trigger = false)
    {
        GameObject box = new GameObject(name);
        box.layer = layer;
        box.transform.position = position;
        BoxCollider collider = box.AddComponent<BoxCollider>();
        collider.size = size;
        collider.isTrigger = trigger;
        box.AddComponent<MeshRenderer>();
        return box;
    }

    static GameObject UI(string name, Transform parent, Vector3 position)
    {
        GameObject ui = new GameObject(name, typeof(RectTransform));
        ui.transform.SetParent(parent, false);
        ui.transform.localPosition = position;
        return ui;
    }

    static TextMeshProUGUI Label(string name, Transform parent, Vector3 position) =>
        UI(name, parent, position).AddComponent<TextMeshProUGUI>();

    static Image Picture(string name, Transform parent, Vector3 position) =>
        UI(name, parent, position).AddComponent<Image>();

    static void BuildLevel1()
    {
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(60, 1, 60), GroundLayer);
        Box("Rock", new Vector3(0, 1.5f, 14), new Vector3(4, 3, 4), ObstacleLayer);

        // The rabbit
        GameObject music = new GameObject("Music", typeof(AudioSource));
        music.GetComponent<AudioSource>().clip = Sound("level_music");
        GameObject rabbit = new GameObject("Rabbit", typeof(CapsuleCollider), typeof(PlayerController));
        rabbit.tag = "Player";
        rabbit.layer = PlayerLayer;
        rabbit.transform.position = new Vector3(0, 0.5f, 0);
        rabbit.GetComponent<CapsuleCollider>().radius = 0.4f;
        Model = new GameObject("Model", typeof(ProceduralAnimator), typeof(Animator), typeof(MeshRenderer)).transform;
        Model.SetParent(rabbit.transform, false);
        Player = rabbit.GetComponent<PlayerController>();
        Player.groundLayer = 1 << GroundLayer;
        Player.obstacleLayer = 1 << ObstacleLayer;
        Set(Player, "_audioSource", rabbit.GetComponent<AudioSource>());
        Set(Player, "_levelMusic", music.GetComponent<AudioSource>());
        Set(Player, "_audioRun", new[] { Sound("run") });
        foreach (string clip in new[] { "Eat", "Jump", "Dash", "TakeDamage", "Death", "RabbitGrowth" })
            Set(Player, "_audio" + clip, Sound(clip));

        GameObject camera = new GameObject("Main Camera", typeof(Camera));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 3, -6);
        camera.transform.LookAt(new Vector3(0, 1.5f, 0));
        camera.AddComponent<ThirdPersonCamera>().target = rabbit.transform;

        Chest = Box("Chest", new Vector3(-12, 0.5f, 0), new Vector3(2, 1, 2), 0, trigger: true);
        Chest.AddComponent<BankZone>();

        // Food
        GameObject carrot = Box("Carrot", Vector3.zero, Vector3.one, 0, trigger: true);
        carrot.tag = "Food";
        EdibleObject edible = carrot.AddComponent<EdibleObject>();
        edible.nutritionValue = 0.25f;
        edible.healAmount = 1;
        EngineHost.MakePrefab(carrot);
        GameObject spawnArea = Box("FoodSpawner", new Vector3(0, 0.5f, 5), new Vector3(30, 1, 30), 2, trigger: true);
        FoodSpawner spawner = spawnArea.AddComponent<FoodSpawner>();
        spawner.spawnArea = spawnArea.GetComponent<BoxCollider>();
        spawner.foodPrefabs = new[] { carrot };
        spawner.maxFoodCount = 6;
        spawner.groundLayer = 1 << GroundLayer;
        spawner.obstacleLayer = 1 << ObstacleLayer;

        // The farmer
        AimMarker = new GameObject("AimMarker").transform;
        GameObject farmer = new GameObject("Farmer", typeof(AudioSource), typeof(AudioSource));
        farmer.transform.position = new Vector3(0, 1, 24);
        GameObject flash = new GameObject("MuzzleFlash");
        flash.transform.SetParent(farmer.transform, false);
        flash.SetActive(false);
        Farmer = farmer.AddComponent<Farmer>();
        Farmer.aimMarker = AimMarker;
        Farmer.player = Player;
        Farmer.muzzleFlash = flash;
        Farmer.patrolRectCenter = new Vector3(0, 0, 5);
        Farmer.patrolRectHalfSize = new Vector2(14, 12);
        AudioSource[] sources = farmer.GetComponentsInChildren<AudioSource>();
        Set(Farmer, "_sfxSource", sources[0]);
        Set(Farmer, "_loopSource", sources[1]);
        foreach (string clip in new[] { "Fire", "ReactToNoise", "Searching", "GiveUp", "Dodge", "DamageRabbit" })
            Set(Farmer, "_audio" + clip + "Clips", new[] { Sound("farmer_" + clip) });

        // Managers
        new GameObject("ScoreManager", typeof(ScoreManager));
        new GameObject("LevelTimer", typeof(LevelTimer)).GetComponent<LevelTimer>().tickSound = Sound("tick");
        GameManager manager = new GameObject("GameManager", typeof(GameManager)).GetComponent<GameManager>();

        // The canvas: the HUD, the end panels
        Transform canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        HUD = UI("HUD", canvas, Vector3.zero);
        TimerText = Label("Timer", HUD.transform, new Vector3(960, 1040, 0));
        Set(TimerText.gameObject.AddComponent<TimerUI>(), "timerText", TimerText);
        ScoreUI score = UI("Score", HUD.transform, new Vector3(100, 1040, 0)).AddComponent<ScoreUI>();
        TotalText = Label("Total", score.transform, Vector3.zero);
        BellyText = Label("Belly", score.transform, new Vector3(80, 0, 0));
        Set(score, "totalScoreText", TotalText);
        Set(score, "bellyScoreText", BellyText);
        HealthUI health = UI("Health", HUD.transform, new Vector3(100, 980, 0)).AddComponent<HealthUI>();
        Hearts = new Image[3];
        for (int i = 0; i < Hearts.Length; i++) Hearts[i] = Picture("Heart" + (i + 1), health.transform, new Vector3(40 * i, 0, 0));
        Set(health, "player", Player);
        Set(health, "heartImages", Hearts);
        Set(health, "fullHeartSprite", new Sprite { name = "heart_full" });
        Set(health, "emptyHeartSprite", new Sprite { name = "heart_empty" });
        GameObject staminaBar = UI("Stamina", HUD.transform, new Vector3(960, 100, 0));
        Stamina = staminaBar.AddComponent<Slider>();
        Stamina.fillRect = Picture("Fill", staminaBar.transform, Vector3.zero).GetComponent<RectTransform>();
        StaminaUI staminaUI = staminaBar.AddComponent<StaminaUI>();
        Set(staminaUI, "player", Player);
        Set(staminaUI, "staminaSlider", Stamina);
        Waypoint waypoint = UI("Waypoint", HUD.transform, Vector3.zero).AddComponent<Waypoint>();
        waypoint.target = Chest.transform;
        waypoint.arrowImage = Picture("Arrow", waypoint.transform, Vector3.zero);
        waypoint.iconImage = Picture("Icon", waypoint.transform, Vector3.zero);
        waypoint.arrowAnimationFrames = new[] { new Sprite { name = "arrow_0" }, new Sprite { name = "arrow_1" }, new Sprite { name = "arrow_2" } };
        Arrow = waypoint.arrowImage.gameObject;
        Icon = waypoint.iconImage.gameObject;
        EatIndicator = Picture("EatIndicator", HUD.transform, new Vector3(960, 600, 0)).gameObject;
        Player.eatIndicatorUI = EatIndicator.GetComponent<Image>();

        GameOverPanel = UI("GameOverPanel", canvas, Vector3.zero);
        GameOverScore = Label("FinalScore", GameOverPanel.transform, Vector3.zero);
        LevelCompletePanel = UI("LevelCompletePanel", canvas, Vector3.zero);
        LevelCompleteScore = Label("FinalScore", LevelCompletePanel.transform, Vector3.zero);

        Set(manager, "player", Player);
        Set(manager, "playerCamera", camera.GetComponent<ThirdPersonCamera>());
        Set(manager, "gameOverPanel", GameOverPanel);
        Set(manager, "levelCompletePanel", LevelCompletePanel);
        Set(manager, "mainHUD", HUD);
        Set(manager, "finalScoreText", GameOverScore);
        Set(manager, "finalScoreTextLevelComplete", LevelCompleteScore);
    }
}
