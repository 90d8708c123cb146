// The scenes that Unity would load from its scene files, built in code: the boot scene and PlayScene,
// with every object, prefab and field the scripts read, and the buttons wired to their methods.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds the two scenes in code and keeps what Program needs to drive them: the list of buttons,
/// the name field and the canvas. Register must run before the first SceneManager.LoadScene, since
/// the scenes are known only by the names it adds.
/// </summary>
public static class Scenes
{
    /// <summary>The buttons of the scene, each with the script and the public method it calls.</summary>
    public static List<(Button button, Component target, string method)> buttons = new List<(Button, Component, string)>();
    /// <summary>
    /// The farm-name field of the naming popup, the same object as GameController.nameInput;
    /// Program's type command writes its text, and refuses when the field is not active in the
    /// hierarchy.
    /// </summary>
    public static InputField nameField;
    /// <summary>
    /// The root of the UI, also GameController.canvas. Program's Screen names only its direct
    /// children that carry no Behaviour, so panels are built from a bare RectTransform, and buttons
    /// placed straight on it are not listed as panels.
    /// </summary>
    public static Transform canvas;

    /// <summary>
    /// Adds each scene under its name with the code that builds it; that code runs each time the
    /// scene loads, not here.
    /// </summary>
    public static void Register()
    {
        // The boot scene holds just three objects, each created with one script.
        SceneManager.AddScene("Boot", () => {
            new GameObject("LocalizationManager", typeof(LocalizationManager));
            new GameObject("Purchaser", typeof(Purchaser));
            new GameObject("Setup", typeof(Setup));
        });
        // BuildPlayScene makes the whole scene from scratch on every load, so a replay gets new
        // objects.
        SceneManager.AddScene("PlayScene", BuildPlayScene);
    }

    /// <summary>
    /// Passing false to SetParent keeps the local position, rotation and scale as set, instead of
    /// keeping the world placement; a null parent leaves the object at the root.
    /// </summary>
    static GameObject Make(string name, Transform parent, params Type[] types)
    {
        var g = new GameObject(name, types);
        g.transform.SetParent(parent, false);
        return g;
    }

    /// <summary>
    /// A template flagged as a prefab, with no parent, for the scripts to Instantiate, such as the
    /// road that Spawner clones once per segment.
    /// </summary>
    static GameObject Prefab(string name, params Type[] types)
    {
        var g = new GameObject(name, types);
        g.prefab = true;
        return g;
    }

    /// <summary>
    /// A panel has only a RectTransform and no Behaviour, which is what Screen looks for when it
    /// names the open panels.
    /// </summary>
    static GameObject Panel(string name, Transform parent) => Make(name, parent, typeof(RectTransform));

    static RectTransform Rect(string name, Transform parent) => Panel(name, parent).GetComponent<RectTransform>();

    /// <summary>
    /// The label starts with no text, and Screen skips empty texts, so a label shows there only
    /// once a script writes to it.
    /// </summary>
    static Text Label(string name, Transform parent) => Make(name, parent, typeof(RectTransform), typeof(Text)).GetComponent<Text>();

    /// <summary>
    /// Creates a button with an Image and records it with its target and method instead of wiring
    /// an onClick. Program's call command finds it as TargetType.Method, which keeps
    /// SettingsController.Show and AnimalMenu.Show apart. It invokes the method by reflection, so
    /// the method must be public and take no argument or one.
    /// </summary>
    static Button Button(string name, Transform parent, Component target, string method)
    {
        var b = Make(name, parent, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
        buttons.Add((b, target, method));
        return b;
    }

    /// <summary>
    /// Gives g a box collider x wide, z deep and 1 high, a trigger unless trigger is false, and the
    /// tag the scripts check on contact.
    /// </summary>
    static GameObject Box(GameObject g, string tag, float x, float z, bool trigger = true)
    {
        var box = g.AddComponent<BoxCollider>();
        box.size = new Vector3(x, 1f, z);
        box.isTrigger = trigger;
        g.tag = tag;
        return g;
    }

    /// <summary>A vehicle crossing a lane along x; the near-miss effect is a wider trigger around it.</summary>
    static GameObject Vehicle(string name, float length, GameObject nearMissEffect)
    {
        // The collider's x size is the vehicle's length, and Screen uses half of it: a car of 0.6
        // counts as near the path while |x| is under 3.3, and the train of 4 while |x| is under 5.
        var v = Box(Prefab(name, typeof(Obstacle)), "Obstacle", length, 0.3f);
        // The train passes null, so it gets no near-miss trigger.
        if (nearMissEffect != null) v.AddComponent<NearMiss>().nearMissPrefab = nearMissEffect;
        return v;
    }

    static void BuildPlayScene()
    {
        // The list is static and outlives a scene, so it is emptied first; otherwise each reload
        // would add another set of buttons behind the destroyed ones.
        buttons.Clear();

        // Creation order is the order of Awake and Start: the Spawner lays the course before
        // GameController.Start reads it.
        var cam = new GameObject("Main Camera", typeof(CameraPan));
        var spawner = new GameObject("Spawner", typeof(Spawner)).GetComponent<Spawner>();
        var gc = new GameObject("GameController", typeof(GameController)).GetComponent<GameController>();
        var farm = new GameObject("Farm", typeof(FarmController)).GetComponent<FarmController>();
        var settings = new GameObject("Settings", typeof(SettingsController)).GetComponent<SettingsController>();
        var unlocks = new GameObject("AnimalUnlocks", typeof(AnimalUnlockManager)).GetComponent<AnimalUnlockManager>();
        var animalMenu = new GameObject("AnimalMenu", typeof(AnimalMenu)).GetComponent<AnimalMenu>();

        gc.cam = cam.transform;
        gc.cameraOffset = new Vector3(0f, 6f, 3.6f);
        gc.cameraAngle = new Vector3(60f, 0f, 0f);
        // Empty here; Spawner.Start adds the farm's target, which Screen's traffic line reads as
        // targets[0].
        gc.targets = new List<float>();
        gc.roads = new List<Road>();
        // The farm's transform is what Spawner moves past the last road as lastSeg.
        gc.lastSeg = farm.transform;
        gc.scoreSound = new GameObject("ScoreSound", typeof(AudioSource)).GetComponent<AudioSource>();
        gc.gameOverSound = new GameObject("GameOverSound", typeof(AudioSource)).GetComponent<AudioSource>();

        // The animals: each runs, walks or flies; under the unlock test the duck comes at level 3 and
        // the parrot at level 5.
        var shadow = Prefab("Shadow");
        var dust = Prefab("Dust", typeof(DustParticles));
        gc.ballModels = new List<GameObject>();
        foreach (var (animal, gait) in new[] { ("Chicken", "Run"), ("Pig", "Run"), ("Cow", "Walk"), ("Duck", "Walk"), ("Parrot", "Fly") }) {
            // The animals are the only solid, non-trigger boxes here: 0.2 by 0.2 and tagged
            // Player.
            var a = Box(Prefab(animal, typeof(Ball), typeof(Animator), typeof(Rigidbody)), "Player", 0.2f, 0.2f, false);
            a.GetComponent<Ball>().shadowPrefab = shadow;
            a.GetComponent<Ball>().dustPrefab = dust;
            // Each Animator gets Idle, Jump and Hit, plus the parameter named after the animal's
            // gait.
            a.GetComponent<Animator>().parameters = new[] { "Idle", "Jump", "Hit", gait }.Select(n => new AnimatorControllerParameter { name = n }).ToArray();
            gc.ballModels.Add(a);
        }
        // With unlockLevelReached at its default of 1, IsUnlocked lets the first three through on
        // a new save.
        unlocks.unlockables = gc.ballModels.Select((m, i) => new AnimalUnlockManager.Unlockable { animalModel = m, unlockLevel = i < 3 ? 1 : 2 * i - 3 }).ToList();

        // The road and all that Road lays on it.
        var road = Prefab("Road", typeof(MeshRenderer), typeof(Road)).GetComponent<Road>();
        spawner.roadPrefab = road.gameObject;
        // One near-miss trigger of 1.8 by 0.7 is shared by every vehicle but the train, so it is
        // wider and deeper than a car's 0.6 by 0.3.
        var nearMiss = Box(Prefab("NearMissEffect"), "ObstacleNearMiss", 1.8f, 0.7f);
        road.obstacles = new List<GameObject> { Vehicle("Car", 0.6f, nearMiss), Vehicle("Taxi", 0.6f, nearMiss) };
        road.obstaclesLarge = new List<GameObject> { Vehicle("Truck", 1.2f, nearMiss), Vehicle("Bus", 1.4f, nearMiss) };
        road.newObstacles = new List<GameObject> { Vehicle("Sports car", 0.6f, nearMiss), Vehicle("Van", 0.7f, nearMiss) };
        road.newObstaclesLarge = new List<GameObject> { Vehicle("Fire truck", 1.3f, nearMiss), Vehicle("Double-decker", 1.4f, nearMiss) };
        road.trainPrefab = Vehicle("Train", 4f, null);
        road.logPrefab = Box(Prefab("Log", typeof(Obstacle)), "Obstacle", 1.2f, 0.3f);
        road.starPrefab = Box(Prefab("Star"), "Star", 0.3f, 0.3f);
        road.scorerPrefab = Box(Prefab("Scorer"), "Scorer", 10f, 0.1f);
        road.lanePrefab = Prefab("Lane");
        road.stripedLine = Prefab("Striped line");
        road.line = Prefab("Line");
        road.cagePrefab = Prefab("Cage");
        road.grassCubePrefab = Prefab("Grass", typeof(MeshRenderer));
        road.props = new List<GameObject> { Prefab("Tree"), Prefab("Rock") };
        road.trainTrackPrefab = Prefab("Track");
        road.riverPrefab = Prefab("River");
        // A scene object, not a prefab; Screen lists TextMesh texts, so the sign shows there once
        // its text is set.
        var sign = new GameObject("RoadSign", typeof(TextMesh), typeof(LocalizedTextMesh));
        sign.GetComponent<LocalizedTextMesh>().key = "hold_to_cross";

        // The farm: the Spawner moves it past the last road; the line gathers 8.5 before it and
        // meets the farm star on the way.
        // The star model is imported at scale 100, so Ball's punch of 15 swells it by 15%.
        gc.farmStar = Box(Make("FarmStar", farm.transform), "Star", 0.01f, 0.003f);
        // At this scale, the collider's local size of 0.01 by 0.003 comes to 1 by 0.3 in the
        // world.
        gc.farmStar.transform.localScale = Vector3.one * 100f;
        // The farm stands at gatherZ + 8.5, so -9.1 puts the star at gatherZ - 0.6, just before
        // the point where the line gathers.
        gc.farmStar.transform.localPosition = new Vector3(0f, 0.3f, -9.1f);
        // A TextMeshPro sign on the farm; GameController has its own farmNameText, a UI Text in
        // FarmView.
        farm.farmNameText = Make("FarmNameSign", farm.transform, typeof(TextMeshPro)).GetComponent<TextMeshPro>();
        Make("WelcomeSign", farm.transform, typeof(TextMeshPro), typeof(LocalizedTextMeshPro)).GetComponent<LocalizedTextMeshPro>().key = "farm_sign";
        // The fence pieces are parented under this group and point back to it through
        // upgradeGroup; the other pieces have none.
        var fences = Make("Fences", farm.transform, typeof(FarmUpgradeGroup)).GetComponent<FarmUpgradeGroup>();
        farm.farmUpgrades = new List<FarmUpgrade>();
        foreach (var piece in new[] { "Barn", "Wooden fence", "Silo", "Stone fence", "Pond", "Windmill" }) {
            var p = Make(piece, piece.EndsWith("fence") ? fences.transform : farm.transform, typeof(FarmUpgrade)).GetComponent<FarmUpgrade>();
            // The count before each add gives x = -2.5, -1.5 and so on up to 2.5 for the six
            // pieces, in a row 3 behind their parent's origin.
            p.transform.localPosition = new Vector3(farm.farmUpgrades.Count - 2.5f, 0f, -3f);
            p.upgradeGroup = piece.EndsWith("fence") ? fences : null;
            farm.farmUpgrades.Add(p);
        }

        // The UI.
        var ui = Panel("Canvas", null).transform;
        canvas = gc.canvas = ui;
        gc.textPopupPrefab = Prefab("TextPopup", typeof(RectTransform), typeof(Text));
        gc.starPopupPrefab = Prefab("StarPopup", typeof(RectTransform), typeof(CanvasGroup), typeof(Image));

        gc.gameUI = Panel("GameUI", ui);
        gc.scoreText = Label("Score", gc.gameUI.transform);
        gc.bestText = Label("Best", gc.gameUI.transform);
        gc.progressParent = Panel("Progress", gc.gameUI.transform);
        // The fill is an Image, so Screen reports it as a bar while its fillAmount is below 1.
        gc.progressFill = Make("ProgressFill", gc.progressParent.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        gc.progressOverlay = Rect("ProgressOverlay", gc.progressParent.transform);
        gc.currLvlText = Label("CurrentLevel", gc.progressParent.transform);
        gc.nextLvlText = Label("NextLevel", gc.progressParent.transform);
        gc.stageParent = Panel("Stages", gc.gameUI.transform);
        gc.stageBkground = Rect("StageBackground", gc.stageParent.transform);
        gc.stageFill = Rect("StageFill", gc.stageParent.transform);

        gc.menuUI = Panel("Menu", ui);
        var play = Button("PlayButton", gc.menuUI.transform, gc, "PlayGame");
        play.gameObject.AddComponent<LocalizedImage>().key = "playButton";

        gc.pregamePopup = Panel("HoldToPlay", ui);
        gc.pregameLevelText = Label("PregameLevel", gc.pregamePopup.transform);
        gc.pregameDescText = Label("PregameDesc", gc.pregamePopup.transform);

        // Screen lists the farm's pieces only while this panel is active in the hierarchy.
        gc.farmPregameUI = Panel("FarmView", ui);
        gc.starText = Label("Stars", gc.farmPregameUI.transform);
        gc.farmNameText = Label("FarmName", gc.farmPregameUI.transform);
        gc.upgradeButton = Button("UpgradeButton", gc.farmPregameUI.transform, gc, "UpgradeFarm");
        gc.upgradeButtonText = Label("UpgradeCost", gc.upgradeButton.transform);
        Button("GoButton", gc.farmPregameUI.transform, gc, "GoToStart");
        Button("AnimalsButton", gc.farmPregameUI.transform, animalMenu, "Show");

        gc.farmTutPopup = Panel("FarmNamePopup", ui);
        // The same InputField goes to Scenes.nameField for Program and to
        // GameController.nameInput.
        nameField = gc.nameInput = Make("NameInput", gc.farmTutPopup.transform, typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();
        gc.tempNameText = Label("NamePreview", gc.farmTutPopup.transform);
        Button("DoneButton", gc.farmTutPopup.transform, gc, "DoneWithFarmTut");

        gc.gameOverPopup = Panel("GameOverPopup", ui);
        gc.gameOverScore = Label("GameOverScore", gc.gameOverPopup.transform);
        gc.gameOverBest = Label("GameOverBest", gc.gameOverPopup.transform);
        // Kept as a GameObject; the timer label is its child, so deactivating the button hides the
        // timer too.
        gc.reviveButton = Button("ReviveButton", gc.gameOverPopup.transform, gc, "Revive").gameObject;
        gc.reviveTimerText = Label("ReviveTimer", gc.reviveButton.transform);
        var retry = Button("RetryButton", gc.gameOverPopup.transform, gc, "Retry");
        // The retry label is GameController.retryButtonText and also carries a LocalizedText keyed
        // retry.
        gc.retryButtonText = Make("RetryText", retry.transform, typeof(RectTransform), typeof(Text), typeof(LocalizedText)).GetComponent<Text>();
        gc.retryButtonText.GetComponent<LocalizedText>().key = "retry";

        gc.completedPopup = Panel("CompletedPopup", ui);
        gc.completedText = Label("CompletedText", gc.completedPopup.transform);
        gc.farmNameParent = Panel("FarmNameParent", gc.completedPopup.transform);
        gc.stageParentComplete = Panel("StagesComplete", gc.completedPopup.transform);
        gc.stageBkgroundComplete = Rect("StageBackgroundComplete", gc.stageParentComplete.transform);
        gc.stageFillComplete = Rect("StageFillComplete", gc.stageParentComplete.transform);
        // A second button for Retry: Program's call takes the first active match in list order, so
        // if both popups were open, RetryButton would win.
        Button("NextButton", gc.completedPopup.transform, gc, "Retry");

        // These two sit on the canvas itself; having Image and Button, they are listed among the
        // buttons, not the panels.
        Button("SettingsButton", ui, settings, "Show");
        Button("NoAdsButton", ui, settings, "ShowNoAdsMenu");
        settings.settingsPopup = Panel("SettingsPopup", ui);
        var s = settings.settingsPopup.transform;
        settings.hapticButton = Button("HapticButton", s, settings, "ToggleHaptic");
        settings.soundButton = Button("SoundButton", s, settings, "ToggleSound");
        settings.privacyButton = Button("PrivacyButton", s, settings, "EditPrivacy").gameObject;
        Button("RestoreButton", s, settings, "RestorePurchases");
        Button("DebugButton", s, settings, "ShowDebugMenu");
        Button("GameCenterButton", s, settings, "ShowGameCenter");
        Button("CloseSettings", s, settings, "Hide");
        // Screen prints a button's sprite name in brackets, so these names are what the toggles
        // show in the output.
        settings.hapticOn = new Sprite { name = "haptic on" };
        settings.hapticOff = new Sprite { name = "haptic off" };
        settings.soundOnSprite = new Sprite { name = "sound on" };
        settings.soundOffSprite = new Sprite { name = "sound off" };
        settings.noAdsPopup = Panel("NoAdsPopup", ui);
        settings.noAdsButton = Button("BuyButton", settings.noAdsPopup.transform, settings, "BuyNoAds");
        Button("CloseNoAds", settings.noAdsPopup.transform, settings, "HideNoAdsMenu");

        // AnimalMenu.Start hides both popups, so they start closed whatever their state here.
        animalMenu.menuPopup = Panel("AnimalMenuPopup", ui);
        animalMenu.entriesText = Label("AnimalEntries", animalMenu.menuPopup.transform);
        Button("CloseAnimals", animalMenu.menuPopup.transform, animalMenu, "Hide");
        animalMenu.newAnimalPopup = Panel("NewAnimalPopup", ui);
        animalMenu.newAnimalText = Label("NewAnimal", animalMenu.newAnimalPopup.transform);
    }
}
