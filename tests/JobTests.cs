/*
 * Drives the game end to end through Harness: each test boots with a seed, an optional A/B cohort
 * and optional saved progress, then issues player commands through Program.Do (call, wait, drag,
 * type) and steps frames with Cross, Finish or Crash. Results are read from scene objects,
 * PlayerPrefs and console text captured by Log, such as the "[VoodooSauce]", "[haptic]", "[sound]"
 * and "[Social]" lines. Boot resets statics and PlayerPrefs, so no test depends on another, but
 * tests must not overlap, which is why parallel runs are disabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Harness;
using Object = UnityEngine.Object;

/// <summary>One test per job of the game, driven through the example's start and the player's commands.</summary>
public class JobTests
{
    /// <summary>
    /// The cohort name carries the three numbers that must appear as the logged arguments, e.g.
    /// Ad120_30_3 gives (120, 30, 3). With no cohort the regex finds no call at all, and
    /// Groups[1].Value is then the empty string.
    /// </summary>
    [Theory]
    [InlineData(null, "")]
    [InlineData("Ad45_45_3", "(45, 45, 3)")]
    [InlineData("Ad120_30_3", "(120, 30, 3)")]
    [InlineData("Ad60_30_3", "(60, 30, 3)")]
    public void Boot_SetsTheAdConditionsShowsTheBannerAndLoadsPlayScene(string ab, string conditions)
    {
        string log = Log(() => Boot(Args(ab)));
        Assert.Equal(conditions, Regex.Match(log, @"SetInterstitialAdsDisplayConditions(\(.*\))").Groups[1].Value);
        // Both banners must be logged and ShowBanner must come first: if ShowGDPRBanner were
        // missing, the upper bound would be -1 and no index could pass.
        Assert.InRange(log.IndexOf("[VoodooSauce] ShowBanner"), 0, log.IndexOf("ShowGDPRBanner"));
        // The Setup object no longer existing shows that boot has left its first scene and loaded
        // the play scene.
        Assert.Null(Object.FindObjectOfType<Setup>());
        Assert.True(Game.menuUI.activeSelf);
    }

    /// <summary>
    /// nl-NL falls back to the English code, texts and font. The Japanese row expects an empty farm
    /// caption, while the French one builds it from the farm name "Player".
    /// </summary>
    [Theory]
    [InlineData("fr-FR", "fr", "NotoSans-Medium", "Rejouer", "Maintiens pour traverser !", "La ferme de Player")]
    [InlineData("ja-JP", "jap", "NotoSansCJKjp-Regular", "リトライ", "長押しで渡ろう！", "")]
    [InlineData("nl-NL", "en", "FredokaOne-Regular", "Retry", "Hold to cross!", "Player's Farm")]
    public void Localization_FollowsTheSystemLanguage(string culture, string code, string font, string retry, string sign, string caption)
    {
        // The prefs action runs after Boot forces en-US, so the culture it sets is the one the
        // game reads at start.
        Boot(() => CultureInfo.CurrentUICulture = new CultureInfo(culture), "--seed", "1");
        var texts = LocalizationManager.instance;
        Assert.Equal(code, texts.GetCurrentLanguage());
        Assert.Equal(retry, Game.retryButtonText.text);
        Assert.Equal(font, Game.retryButtonText.font.name);
        Assert.Equal(sign, Find("RoadSign")[0].GetComponent<TextMesh>().text);
        var welcome = Find("WelcomeSign")[0].GetComponent<TextMeshPro>();
        Assert.Equal(texts.GetLocalizedValue("farm_sign"), welcome.text);
        // The TextMeshPro sign uses the SDF asset of the same font that the uGUI retry text uses.
        Assert.Equal(font + " SDF", welcome.font.name);
        Assert.Equal(caption, FarmController.instance.farmNameText.text);
        Assert.Equal("playButton", Find("PlayButton")[0].GetComponent<Image>().sprite.name);
        // The level label is a template in which "#" is replaced by the level number, which is 1
        // on a fresh save.
        Assert.Equal(texts.GetLocalizedValue("level").Replace("#", "1"), Game.currLvlText.text);
        // A missing key does not throw; it returns this fixed text followed by the current
        // language code.
        Assert.Equal("Localized text not found - " + code, texts.GetLocalizedValue("nope"));
    }

    [Fact]
    public void Course_RoadsAndTargetsInStepWithTheFarmPastTheLastRoad()
    {
        Boot("--seed", "1");
        var roads = Game.roads;
        // Seed 1 at level 1 builds four roads. Each road has one target, which is where the line
        // stops, and one scorer.
        Assert.Equal(4, Spawner.targetNumSegs);
        Assert.Equal(Spawner.targetNumSegs, roads.Count);
        Assert.Equal(roads.Count, Game.targets.Count);
        Assert.Equal(roads.Count, Find("Scorer(Clone)").Length);
        // Road depth is localScale.z × 10, so ± localScale.z × 5 spans a road. Each target except
        // the last must fall inside the following road.
        for (int i = 0; i + 1 < roads.Count; i++) {
            var next = roads[i + 1].transform;
            Assert.InRange(Game.targets[i], next.position.z - next.localScale.z * 5f, next.position.z + next.localScale.z * 5f);
        }
        var last = roads.Last().transform;
        // The animals gather 8.5 units before lastSeg, and that point must lie beyond the far edge
        // of the last road.
        float gather = Game.lastSeg.position.z - 8.5f;
        Assert.True(gather > last.position.z + last.localScale.z * 5f);
        // The last target is the back of the gathered line, with animals 0.4 apart: for 6 animals,
        // gather + 5 × 0.4 − 0.5 = gather + 1.5.
        Assert.Equal(gather + (Road.numBalls - 1) * 0.4f - 0.5f, Game.targets.Last(), 3);
    }

    [Fact]
    public void StartOfRun_PastLevelOne_FarmViewThenGoPansToTheLine()
    {
        // Past level 1 the game opens on the farm. Targets hold one entry more than the roads
        // until GoToStart pans back, after which the counts match.
        Boot(Level(2), "--seed", "1");
        Assert.True(Game.farmPregameUI.activeSelf);
        Assert.False(Game.menuUI.activeSelf);
        Assert.Equal(Game.roads.Count + 1, Game.targets.Count);
        float first = Game.targets[0];
        Assert.True(Game.cam.position.z > Game.roads.Last().transform.position.z);
        Do("call GameController.GoToStart");
        Assert.False(Game.farmPregameUI.activeSelf);
        Assert.False(Game.pregamePopup.activeSelf);
        Do("wait 2");
        Assert.True(Game.pregamePopup.activeSelf);
        Assert.Equal("Level 2", Game.pregameLevelText.text);
        // After the pan, the camera rests 3.6 units behind the first target, the same offset it
        // keeps while following crossings.
        Assert.Equal(first - 3.6f, Game.cam.position.z, 3);
        Assert.Equal(Game.roads.Count, Game.targets.Count);
        // Caged animals sit further along the course, so only animals at or behind the first
        // target are the waiting line; the 0.01 absorbs float error.
        var line = Balls().Select(b => b.transform.position).Where(p => p.z <= first + 0.01f).OrderByDescending(p => p.z).ToList();
        Assert.Equal(5, line.Count);
        // The five animals stand 0.4 apart, from the target back to first − 1.6.
        for (int i = 0; i < 5; i++) Assert.Equal(first - 0.4f * i, line[i].z, 3);
    }

    [Fact]
    public void Crossing_HoldSendsTheLineRoadByRoadFreesTheCagedAndGathersAtTheFarm()
    {
        Boot("--seed", "5");
        Do("call GameController.PlayGame");
        Assert.True(Game.pregamePopup.activeSelf);
        // The cage is taken before crossing because Game.roads drops the crossed road, which turns
        // index 1 into index 0.
        var cage = Game.roads[1].cage;
        float target = Game.targets[0];
        Cross();
        Assert.False(Game.pregamePopup.activeSelf);
        Assert.Equal(3, Game.roads.Count);
        // Progress is the share of roads crossed: 1 of 4 gives 0.25.
        Assert.Equal(0.25f, Game.progressFill.fillAmount);
        // The camera moves to 3.6 behind the target that was reached, the one read before the
        // crossing.
        Assert.Equal(target - 3.6f, Game.cam.position.z, 3);
        Do("wait 1");
        // About a second after the crossing, the next road's cage has been raised above y 1.
        Assert.True(cage.transform.position.y > 1f);
        Finish();
        Do("wait 2");
        Assert.True(Game.completedPopup.activeSelf);
        Assert.Equal(1f, Game.progressFill.fillAmount);
        // The count includes the animals freed from cages, so every animal of the level arrived
        // alive.
        Assert.Equal(Road.numBalls, Balls().Length);
        float gather = Game.lastSeg.position.z - 8.5f;
        // Every animal ends within 3.6 units past the gather point and plays the Jump trigger.
        Assert.All(Balls(), b => Assert.InRange(b.transform.position.z, gather - 0.01f, gather + 3.6f));
        Assert.All(Balls(), b => Assert.Equal("Jump", b.GetComponent<Animator>().lastTrigger));
    }

    [Fact]
    public void Traffic_VehiclesRunTheirLanesWithNearMissEffectsAndStopOnAHit()
    {
        Boot("--seed", "1");
        // Three seconds of waiting let traffic spawn before any animal moves.
        Do("wait 3");
        var cars = Object.FindObjectsOfType<Obstacle>();
        Assert.NotEmpty(cars);
        // Each vehicle is within 1 unit of some road's z extent, so none leaves its lanes.
        Assert.All(cars, c => Assert.Contains(Game.roads, r => Math.Abs(c.transform.position.z - r.transform.position.z) < r.transform.localScale.z * 5f + 1f));
        var effects = Find("NearMissEffect(Clone)");
        // Only vehicles that carry a NearMiss component get an effect, which sits at exactly that
        // vehicle's position.
        Assert.Equal(cars.Count(c => c.GetComponent<NearMiss>()), effects.Length);
        Assert.All(effects, e => Assert.Contains(cars, c => c.transform.position.Equals(e.position)));
        Do("call GameController.PlayGame");
        Cross();
        Crash();
        // Positions are snapshotted after the hit; half a second later exactly one vehicle has not
        // moved, the one that struck.
        var before = Object.FindObjectsOfType<Obstacle>().ToDictionary(o => o, o => o.transform.position);
        Do("wait 0.5");
        var stopped = before.Where(o => o.Key.transform.position.Equals(o.Value)).Select(o => o.Key).ToList();
        Assert.Single(stopped);
        var dead = Balls().Single(b => b.GetComponent<Animator>().lastTrigger == "Hit").transform.position;
        // The stopped vehicle is within half its collider width plus 0.1 of the dead animal along
        // x.
        float reach = stopped[0].GetComponent<BoxCollider>().size.x / 2f + 0.1f;
        Assert.InRange(stopped[0].transform.position.x - dead.x, -reach, reach);
    }

    [Fact]
    public void Scoring_EachAnimalAcrossAddsTheLevelAndANearMissTenTimesIt()
    {
        // Level 2 makes each animal worth 2. The Sounds cohort turns on "[sound]" lines and seed 3
        // sets the traffic.
        Boot(Level(2), Args("Sounds", 3));
        Do("call GameController.GoToStart", "wait 1");
        var popups = new HashSet<string>();
        // Score popups are short-lived, so their texts are collected on every frame of the
        // crossing.
        string log = Log(() => Cross(() => popups.UnionWith(Find("TextPopup(Clone)").Select(t => t.GetComponent<Text>().text))));
        int near = Count(log, "near miss!");
        // There is one light haptic per animal across and one medium haptic per near miss.
        Assert.Equal(5, Count(log, "[haptic] ImpactLight"));
        Assert.Equal(near, Count(log, "[haptic] ImpactMedium"));
        Assert.InRange(near, 1, 5);
        // Each animal adds the level and each near miss adds ten times the level, e.g. 2 near
        // misses give 2 × 5 + 20 × 2 = 50.
        Assert.Equal((2 * 5 + 20 * near).ToString(), Game.scoreText.text);
        Assert.Contains("+2", popups);
        Assert.Contains("Near miss!\n+20", popups);
        // Both pitches are heard within one crossing, so the score sound's pitch changes from one
        // animal to the next.
        Assert.Contains("[sound] ScoreSound (pitch 0.78)", log);
        Assert.Contains("[sound] ScoreSound (pitch 0.90)", log);
    }

    [Fact]
    public void GameOver_SavesTheBestShowsThePopupLateAndCountsTheReviveDown()
    {
        Boot("--seed", "1");
        Do("call GameController.PlayGame");
        Cross();
        string log = Log(Crash);
        Assert.Contains(Balls(), b => b.GetComponent<Animator>().lastTrigger == "Hit");
        // At level 1 each animal scores 1, so five animals across before the hit give 5, which is
        // also saved as best and reported to the leaderboard.
        Assert.Equal("5", Game.gameOverScore.text);
        Assert.Equal(5, PlayerPrefs.GetInt("best"));
        Assert.Equal("Best: 5", Game.gameOverBest.text);
        Assert.Contains("[Social] ReportScore 5 to animalrescue.bestscore", log);
        Assert.False(Game.gameUI.activeSelf);
        // The game UI hides at once, but the popup is still hidden at 0.4 s and shown by 0.5 s.
        Do("wait 0.4");
        Assert.False(Game.gameOverPopup.activeSelf);
        Do("wait 0.1");
        Assert.True(Game.gameOverPopup.activeSelf);
        Assert.True(Game.reviveButton.activeSelf);
        // The revive countdown starts at 5 and reads 3 two seconds later. The button is gone after
        // five seconds.
        Assert.Equal("5", Game.reviveTimerText.text);
        Do("wait 2");
        Assert.Equal("3", Game.reviveTimerText.text);
        Do("wait 3");
        Assert.False(Game.reviveButton.activeSelf);
    }

    [Fact]
    public void Revive_PutsTheLineBackWithItsScoreOncePerLoad()
    {
        Boot("--seed", "1");
        Do("call GameController.PlayGame");
        Cross();
        Crash();
        Do("wait 1", "call GameController.Revive");
        // Reviving clears the game over state, restores the game UI, keeps the score and takes
        // every animal out of its Hit state.
        Assert.False(Game.isGameOver);
        Assert.False(Game.gameOverPopup.activeSelf);
        Assert.True(Game.gameUI.activeSelf);
        Assert.Equal("5", Game.scoreText.text);
        Assert.DoesNotContain(Balls(), b => b.GetComponent<Animator>().lastTrigger == "Hit");
        var road = Game.roads[0].transform;
        // Animals still short of the road's far edge are the ones that cross next, and each should
        // give exactly one light haptic.
        int waiting = Balls().Count(b => b.transform.position.z < road.position.z + road.localScale.z * 5f);
        string log = Log(() => Cross());
        Assert.Equal(waiting, Count(log, "[haptic] ImpactLight"));
        // The revived run carries on where it stopped: two of the four roads are then crossed.
        Assert.Equal(2, Game.roads.Count);
        Crash();
        Do("wait 1");
        Assert.True(Game.gameOverPopup.activeSelf);
        Assert.False(Game.reviveButton.activeSelf);
        // A second revive in the same load is refused: the button is hidden and the command
        // returns a message instead of null.
        Assert.NotNull(Program.Do("call GameController.Revive"));
    }

    [Fact]
    public void Retry_ReloadsPlaySceneKeepingTheScore()
    {
        Boot("--seed", "1");
        Do("call GameController.PlayGame");
        Finish();
        string score = Game.scoreText.text;
        // The old controller is kept so the test can show that Retry builds a new one.
        var old = Game;
        // After a completed level, Retry shows an interstitial, loads the next level and keeps the
        // score.
        string log = Log(() => Do("wait 2", "call GameController.Retry"));
        Assert.Contains("ShowInterstitial", log);
        Assert.NotSame(old, Game);
        Assert.Equal(score, Game.scoreText.text);
        Assert.Equal("Level 2", Game.currLvlText.text);
        Assert.True(Game.menuUI.activeSelf);
        Do("call GameController.PlayGame");
        Crash();
        Do("wait 1", "call GameController.Retry");
        // After a game over, Retry starts again from 0.
        Assert.Equal("0", Game.scoreText.text);
    }

    [Fact]
    public void Complete_ShowsThePopupSavesTheLevelAndNamesTheFarm()
    {
        Boot("--seed", "1");
        Do("call GameController.PlayGame");
        string log = Log(() => Finish());
        Do("wait 2");
        Assert.True(Game.completedPopup.activeSelf);
        // The completion text counts every animal, caged ones included, and OnGameFinished is
        // logged with the final score text.
        Assert.Equal($"You rescued {Road.numBalls} animals!", Game.completedText.text);
        Assert.Contains($"OnGameFinished(complete: True, score: {Game.scoreText.text})", log);
        // The first completion saves level 2 and opens the farm tutorial.
        Assert.Equal(2, PlayerPrefs.GetInt("levelNumber"));
        Assert.True(Game.farmPregameUI.activeSelf);
        Assert.True(Game.farmTutPopup.activeSelf);
        // The typed name is previewed with "'s Farm" appended. DoneWithFarmTut saves the bare name
        // and shows the caption on both the UI and the farm.
        Do("type Bob");
        Assert.Equal("Bob's Farm", Game.tempNameText.text);
        Do("call GameController.DoneWithFarmTut");
        Assert.False(Game.farmTutPopup.activeSelf);
        Assert.Equal("Bob", PlayerPrefs.GetString("farmName"));
        Assert.Equal("Bob's Farm", Game.farmNameText.text);
        Assert.Equal("Bob's Farm", FarmController.instance.farmNameText.text);
    }

    [Fact]
    public void Complete_InStagesMode_CountsStagesThenTheLevel()
    {
        // In the Stages cohort, one level is two stages and only the second one advances the
        // level.
        Boot(Args("Stages"));
        Do("call GameController.PlayGame");
        Finish();
        Assert.Equal("Stage 1/2 Completed", Game.completedText.text);
        Assert.False(Game.farmTutPopup.activeSelf);
        // The default of 1 holds because no level number is saved after the first stage.
        Assert.Equal(1, PlayerPrefs.GetInt("levelNumber", 1));
        Do("wait 2", "call GameController.Retry", "call GameController.PlayGame");
        // The stage bar keeps the same width from the start of stage 2 through a revive.
        Assert.Equal(122f, Game.stageFill.sizeDelta.x);
        Crash();
        Do("wait 1", "call GameController.Revive");
        Assert.Equal(122f, Game.stageFill.sizeDelta.x);
        Finish();
        Assert.Equal("Stage 2/2 Completed", Game.completedText.text);
        Assert.True(Game.farmTutPopup.activeSelf);
        Assert.Equal(2, PlayerPrefs.GetInt("levelNumber"));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("StarLane")]
    public void Stars_CollectedOnTheWayAreSavedWithAPopup(string ab)
    {
        Boot(Args(ab));
        // With no cohort every animal brings one star. With StarLane the stars lie on the course
        // and are counted before play.
        int stars = ab == null ? Road.numBalls : Find("Star(Clone)").Length;
        Assert.Equal(ab == null, Game.farmStar.activeSelf);
        Do("call GameController.PlayGame");
        int popups = 0;
        // Star popups are short-lived, so the largest number seen on any frame is kept.
        Finish(() => popups = Math.Max(popups, Find("StarPopup(Clone)").Length));
        Assert.True(popups > 0);
        // A fresh save starts with 10 stars, and every star collected is added to it and saved.
        Assert.Equal(10 + stars, PlayerPrefs.GetInt("stars"));
        Assert.Equal((10 + stars).ToString(), Game.starText.text);
        Assert.Empty(Find("Star(Clone)"));
    }

    [Fact]
    public void Farm_UpgradesSpendStarsAndShowTheHighestPieceOfAGroup()
    {
        // Level 2 with 99 stars can pay for every upgrade: 99 − 10 − 15 − 20 − 25 = 29 stars are
        // left.
        Boot(Level(2, 99), "--seed", "1");
        // Pieces lists the farm pieces currently in the scene by name.
        string Pieces() => string.Join(", ", Object.FindObjectsOfType<FarmUpgrade>().Select(f => f.name));
        Assert.Equal("Barn", Pieces());
        Do("wait 0.25");
        Assert.True(Game.upgradeButton.transform.localScale.x > 1f);
        // Each purchase costs the label's amount and adds a piece. Stone fence replaces Wooden
        // fence, so only the highest piece of a group stays.
        foreach (var (cost, pieces) in new[] { (10, "Barn, Wooden fence"), (15, "Barn, Wooden fence, Silo"), (20, "Barn, Silo, Stone fence"), (25, "Barn, Silo, Stone fence, Pond") }) {
            Assert.Equal(cost.ToString(), Game.upgradeButtonText.text);
            int stars = int.Parse(Game.starText.text);
            Do("call GameController.UpgradeFarm", "wait 1");
            Assert.Equal(pieces, Pieces());
            Assert.Equal(stars - cost, PlayerPrefs.GetInt("stars"));
            Assert.Equal((stars - cost).ToString(), Game.starText.text);
        }
        // The four purchases start from 1 and take the saved counter to 5.
        Assert.Equal(5, PlayerPrefs.GetInt("upgradeNumber"));
        var pond = Find("Pond")[0].position;
        // After the last purchase the camera is aimed at the new pond, offset in x by its z
        // distance over the tangent of the fixed view angle.
        Assert.Equal(pond.x + (pond.z - Game.cam.position.z) / Mathf.Tan(1.3613569f), Game.cam.position.x, 3);
        // With 29 stars left the button is greyed out, and the command reports that instead of
        // buying.
        Assert.Equal("UpgradeButton is greyed out", Program.Do("call GameController.UpgradeFarm"));
        // At counter 6 the windmill is also shown and the upgrade button is hidden.
        Boot(() => { Level(2)(); PlayerPrefs.SetInt("upgradeNumber", 6); }, "--seed", "1");
        Assert.Equal("Barn, Silo, Stone fence, Pond, Windmill", Pieces());
        Assert.False(Game.upgradeButton.gameObject.activeSelf);
    }

    [Fact]
    public void CameraPan_DragsWithinBoundsOnceEnabledButNotUnderTheAnimalMenu()
    {
        Boot(Level(2), "--seed", "1");
        var start = Game.cam.position;
        // Dragging right after boot does nothing; panning only works once the first second has
        // passed.
        Do("drag 108 0");
        Assert.Equal(start.x, Game.cam.position.x);
        // 108 pixels move the camera one unit, against the drag in x and in z.
        Do("wait 1", "drag 108 -108");
        Assert.Equal(start.x - 1f, Game.cam.position.x, 3);
        Assert.Equal(start.z + 1f, Game.cam.position.z, 3);
        // Large drags are clamped: the camera stays within −6 to +7 of its start in x and −3 to +6
        // in z.
        Do("drag -5400 -5400");
        Assert.Equal(start.x + 7f, Game.cam.position.x, 3);
        Assert.Equal(start.z + 6f, Game.cam.position.z, 3);
        // While the animal menu is open, drags leave the camera where it is.
        Do("call AnimalMenu.Show", "drag 5400 5400");
        Assert.Equal(start.x + 7f, Game.cam.position.x, 3);
        Do("call AnimalMenu.Hide", "drag 5400 5400");
        Assert.Equal(start.x - 6f, Game.cam.position.x, 3);
        Assert.Equal(start.z - 3f, Game.cam.position.z, 3);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("Sounds")]
    public void Settings_ShowSavesTheTogglesAndReachesTheServices(string ab)
    {
        // The sound toggle is only offered with a cohort. Haptics default to on.
        Boot(Args(ab));
        var settings = Object.FindObjectOfType<SettingsController>();
        Do("call SettingsController.Show");
        Assert.True(settings.settingsPopup.activeSelf);
        Assert.True(settings.privacyButton.activeSelf);
        Assert.Equal("haptic on", settings.hapticButton.image.sprite.name);
        Assert.Equal(ab != null, settings.soundButton.gameObject.activeSelf);
        // Each settings action must reach its service, as shown by its logged line.
        string log = Log(() => Do("call SettingsController.EditPrivacy", "call SettingsController.RestorePurchases",
            "call SettingsController.ShowDebugMenu", "call SettingsController.ShowGameCenter", "call SettingsController.ToggleHaptic"));
        Assert.Contains("ShowGDPRSettings", log);
        Assert.Contains("RestorePurchases", log);
        Assert.Contains("ShowCohortDebugMenu", log);
        Assert.Contains("[Social] ShowLeaderboardUI", log);
        Assert.Equal("haptic off", settings.hapticButton.image.sprite.name);
        // Toggles are saved as 0 in PlayerPrefs; the default of 1 proves the key was written.
        Assert.Equal(0, PlayerPrefs.GetInt("haptic", 1));
        if (ab != null) {
            Do("call SettingsController.ToggleSound");
            Assert.Equal("sound off", settings.soundButton.image.sprite.name);
            Assert.Equal(0, PlayerPrefs.GetInt("sound", 1));
        }
        Do("call SettingsController.Hide", "call GameController.PlayGame");
        // With haptics and sound off, a whole crossing logs neither.
        log = Log(() => Cross());
        Assert.False(settings.settingsPopup.activeSelf);
        Assert.DoesNotContain("[haptic]", log);
        Assert.DoesNotContain("[sound]", log);
    }

    [Fact]
    public void NoAds_OfferedToAReadyStoreAndPremiumOnlyWhenPaid()
    {
        // The store initializes as soon as its delegate registers, so the buy button is
        // interactable at once.
        Boot("--seed", "1");
        var settings = Object.FindObjectOfType<SettingsController>();
        Do("call SettingsController.ShowNoAdsMenu");
        Assert.True(settings.noAdsPopup.activeSelf);
        Assert.True(settings.noAdsButton.interactable);
        // VoodooSauce answers the purchase as declined unless storeAnswersPaid is set. The failure
        // leaves the player without premium and closes the popup.
        string log = Log(() => Do("call SettingsController.BuyNoAds"));
        Assert.Contains("Purchase com.alriria.noads", log);
        Assert.Contains("IAP OnPurchaseFailure", log);
        Assert.False(VoodooSauce.IsPremium());
        Assert.False(settings.noAdsPopup.activeSelf);
        // With paid answers the same purchase enables premium, and the button then stays disabled.
        VoodooSauce.storeAnswersPaid = true;
        Do("call SettingsController.ShowNoAdsMenu", "call SettingsController.BuyNoAds");
        Assert.True(VoodooSauce.IsPremium());
        Do("call SettingsController.ShowNoAdsMenu");
        Assert.False(settings.noAdsButton.interactable);
    }

    [Fact]
    public void AnimalUnlocks_SpawnUnlockedAnimalsAndAnnounceTheDuckAtLevelThree()
    {
        // At level 2 only Chicken, Pig and Cow spawn.
        Boot(Level(2), Args("AnimalUnlocks"));
        string[] Names() => Balls().Select(b => b.name.Replace("(Clone)", "")).Distinct().ToArray();
        Assert.All(Names(), n => Assert.Contains(n, new[] { "Chicken", "Pig", "Cow" }));
        Do("call GameController.GoToStart", "wait 1");
        // Finishing level 2 reaches level 3, which unlocks Duck, while Parrot stays listed with
        // its level 5 requirement.
        string log = Log(() => Finish());
        Assert.Contains("animal unlocked: Duck", log);
        Assert.DoesNotContain("animal unlocked: Parrot", log);
        Assert.Equal(3, PlayerPrefs.GetInt("unlockLevelReached"));
        Assert.True(AnimalMenu.instance.newAnimalPopup.activeSelf);
        Assert.Equal("New animal: Duck!", AnimalMenu.instance.newAnimalText.text);
        Assert.Contains("Duck: 0 saved", AnimalMenu.instance.entriesText.text);
        Assert.Contains("Parrot: Level 5", AnimalMenu.instance.entriesText.text);
        // Every animal saved is counted under its species, and the counts add up to the five
        // delivered.
        Assert.Equal(5, new[] { "Chicken", "Pig", "Cow", "Duck", "Parrot" }.Sum(n => PlayerPrefs.GetInt("saved_" + n)));
        Do("wait 2", "call GameController.Retry");
        // After Retry the newly unlocked Duck can spawn, and the menu shows each species' saved
        // count.
        Assert.Contains("Duck", Names());
        Assert.Contains($"Cow: {PlayerPrefs.GetInt("saved_Cow")} saved", AnimalMenu.instance.entriesText.text);
    }
}
