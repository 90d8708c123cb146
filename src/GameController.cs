/*
 * Runs one play session of a road-crossing game. Animals wait in a queue in front of a list of
 * target Z positions. Each press sends the next animal across the current road. Once every animal
 * has crossed, the camera tweens to the next target and the first entries of targets and roads are
 * removed. Static fields such as score, stage progress, farm animals and startAtFarm survive the
 * scene reload in Retry, so progress carries between stages. MakeGameOver zeroes them after saving
 * copies, which ReviveRVCallback restores. Awake sizes the run, Start and Setup spawn animals and
 * place the camera, Update gates Shoot, and Complete or MakeGameOver ends it.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameController : MonoBehaviour {

    /// <summary>
    /// Set in Awake so other scripts and the static GetNumSegs can reach the live controller;
    /// GetNumSegs reads levelNumber through it.
    /// </summary>
    public static GameController instance;

    public Transform cam;

    /// <summary>
    /// Allows one revive per loaded scene: set by ReviveRVCallback, and MakeGameOver hides the
    /// revive button once it is true.
    /// </summary>
    bool hasRevived;
    public GameObject ball;
    /// <summary>
    /// Queue of animals in the order they are sent; Shoot reads it by ballIdx, and cage rescues are
    /// inserted at index 0.
    /// </summary>
    List<GameObject> balls = new List<GameObject>();
    public List<GameObject> ballModels;

    /// <summary>
    /// Index in balls of the next animal Shoot sends; it wraps to 0 once every animal on the
    /// current road has gone.
    /// </summary>
    int ballIdx;
    /// <summary>
    /// Count of roads finished in this scene; it drives progressFill as a fraction of
    /// Spawner.targetNumSegs when stages are off.
    /// </summary>
    int numCompleted;
    public bool isGameOver;
    public GameObject gameOverPopup;
    public GameObject completedPopup;
    public Text currLvlText;
    public Text nextLvlText;
    public GameObject progressParent;
    public Image progressFill;
    public RectTransform progressOverlay;
    public Text scoreText;
    /// <summary>
    /// Static, so the running score survives reloads of PlayScene between stages and is zeroed only
    /// in MakeGameOver.
    /// </summary>
    static int score;
    public GameObject gameUI;
    public Text gameOverScore; 
    public Text gameOverBest;
    public Text bestText;
    public GameObject textPopupPrefab;
    public Transform canvas;
    /// <summary>
    /// Chooses whether Start opens at the farm view or at the menu; it is cleared at level 1, at
    /// game over and on completion.
    /// </summary>
    public static bool startAtFarm = true;

    public GameObject farmPregameUI;
    public Text starText;
    public Text pregameLevelText;
    public Text pregameDescText;

    public GameObject farmTutPopup;

    public GameObject menuUI;

    public RectTransform stageBkground;
    public RectTransform stageFill;
    public GameObject stageParent;

    public RectTransform stageBkgroundComplete;
    public RectTransform stageFillComplete;
    public GameObject stageParentComplete;

    public GameObject farmNameParent;

    /// <summary>
    /// Seconds left to accept a revive; Update counts it down while isGameOver and hides the button
    /// below zero.
    /// </summary>
    float reviveTimer = 5f;

    /// <summary>
    /// Z positions the queue stops at, consumed from the front; index 0 is always the road in play
    /// and the last entry is the farm end.
    /// </summary>
    public List<float> targets;
    /// <summary>
    /// Removed in step with targets when the camera reaches the next road, so roads[0] is the road
    /// currently being crossed.
    /// </summary>
    public List<Road> roads;

    Vector3 camAdjustment;

    List<AnimalUnlockManager.Unlockable> unlockables = new List<AnimalUnlockManager.Unlockable>();

    public GameObject pregamePopup;
    public Text completedText;

    public Text upgradeButtonText;

    Vector3 camStartPos;

    bool readyToPlay;

    int numStars;

    /// <summary>
    /// Z of the most recently consumed target; revive uses it to line animals back up at the start
    /// of the current road.
    /// </summary>
    float lastTargetZ;

    public GameObject starPopupPrefab;

    public InputField nameInput;
    public Text tempNameText;
    public Text farmNameText;

    /// <summary>
    /// Animals that have reached the far side of the current road; it sets the score sound pitch,
    /// is reset per road, and marks where a revive resumes.
    /// </summary>
    int numBallsAcross;
    Road lastRoad;
    /// <summary>
    /// True when the current road began by freeing a caged animal, which shifts revive positions
    /// forward by one animalGap.
    /// </summary>
    bool lastWasCage;

    public Button upgradeButton;

    float shootSpeed = 5f;

    /// <summary>
    /// Static stage counter for the stages variant, restored on revive from
    /// stagesCompletedBeforeGameOver.
    /// </summary>
    static int stagesCompleted;
    /// <summary>
    /// Static and zero until first computed in Awake, then rerolled only when a level is finished
    /// in Complete.
    /// </summary>
    static int stagesPerLevel;

    bool canShoot = true;
    int numBalls = 5;
    public int levelNumber = 1;

    /// <summary>
    /// Distance the camera sits behind targets[0]; Setup replaces it with cameraOffset.z and Shoot
    /// widens it for the final road.
    /// </summary>
    float camOffset = 3.6f;
    float animalGap = 0.4f;
    float shotDelay = 0.15f;
    Sequence upgradeButtonSeq;

    public GameObject reviveButton;
    public Text reviveTimerText;

    public AudioSource scoreSound;
    public AudioSource gameOverSound;

    public Text retryButtonText;



    /// <summary>
    /// Animals rescued across the stages of the current level; Setup shows up to 30 of them as farm
    /// decoration.
    /// </summary>
    static int numAnimalsInFarm;

    public static bool hasSounds;

    public Vector3 cameraOffset;
    public Vector3 cameraAngle;

    public GameObject farmStar;
    public Transform lastSeg;

    private void Awake()
    {
        instance = this;

        // Level progress is persisted, so a new session resumes at the saved level; 1 is the
        // default on first launch.
        levelNumber = PlayerPrefs.GetInt("levelNumber", 1);

        if (levelNumber == 1) {
            startAtFarm = false;
        }

        numStars = PlayerPrefs.GetInt("stars", 10);
        starText.text = numStars.ToString("n0");

        string farmName = PlayerPrefs.GetString("farmName", "Player");
        farmNameText.text = LocalizationManager.instance.GetLocalizedValueReplace("players_farm", "[Player Name]", farmName);

        if (ABTestManager.TestingGameplaySpeedAndDifficultyIncrease) {
            shootSpeed = 6.25f;
            shotDelay = 0.12f;
            // Faster variant: shots travel at 6.25 and repeat every 0.12 s, and the queue grows
            // with level, e.g. level 10 gives (int)9.25 = 9 animals, clamped to 5..25.
            numBalls = Mathf.Clamp((int)(6.25f + levelNumber * 0.30f), 5, 25);
        } else if (ABTestManager.TestingTinyLoops) {
            // A fresh run, or a reset stage count, restarts at 5 animals; otherwise the count left
            // at the last Complete carries over, including freed cage animals.
            if (score == 0 || (ABTestManager.TestingStagesResetOnComplete && stagesCompleted == 0)) {
                numBalls = 5;
            } else {
                numBalls = lastNumBalls;
            }
        } else {
            // Default sizing: level 10 gives (int)(5.25 + 3.0) = 8 animals; the clamp holds the
            // count between 5 and 15.
            numBalls = Mathf.Clamp((int)(5.25f + levelNumber * 0.30f), 5, 15);
        }

        // Computing the stage count only when it is zero keeps the same count across the scene
        // reloads within one level.
        if (stagesPerLevel == 0) {
            stagesPerLevel = GetStagesPerLevel();
        }

        // Road reads the animal count statically, so it is assigned before Road.Reset runs.
        Road.numBalls = numBalls;
        Road.Reset();

        pregameLevelText.text = LocalizationManager.instance.GetLocalizedValueReplace("level", "#", levelNumber.ToString());
        pregameDescText.text = "Rescue " + numBalls + " animals" ;

        DOTween.Init();

        if (ABTestManager.TestingSounds) {
            hasSounds = true;
        } else {
            hasSounds = false;
        }

        if (ABTestManager.TestingCameraBehind) {
            cameraOffset = new Vector3(0f, 5f, 3.6f);
            cameraAngle = new Vector3(50f, 0f, 0f);
        }

        // Applied here so both the default angle and the camera-behind override take effect before
        // Start positions the camera.
        cam.transform.eulerAngles = cameraAngle;
    }

    public void SetReadyToPlay(bool b) {
        readyToPlay = b;
    }

    int GetStagesPerLevel() {
        // Random.Range with ints excludes its maximum: at level 1 the bound is (int)3.72 = 3, so
        // always 2 stages; from level 17 the bound caps at (int)5.6 = 5, giving 2 to 4.
        return Random.Range(2, (int)(3.6f + Mathf.Min(2f, levelNumber * 0.12f)));
    }

    public float GetAnimalGap() {
        return animalGap;
    }

    /// <summary>
    /// Persists the new star total straight away and plays the star fly-in popup.
    /// </summary>
    public void AddStars(int amt) {
        numStars += amt;
        PlayerPrefs.SetInt("stars", numStars);
        starText.text = numStars.ToString("n0");

        InitStarPopup();
    } 

    public void UpdateFarmName() {
        tempNameText.text = LocalizationManager.instance.GetLocalizedValueReplace("players_farm", "[Player Name]", nameInput.text);
    }

    public void DoneWithFarmTut() {
        string farmName = nameInput.text;

        // An empty name entry falls back to the same default that Awake uses when nothing is
        // saved.
        if (farmName == string.Empty) {
            farmName = "Player";
        }

        FarmController.instance.SetFarmName(farmName);
        farmNameText.text = LocalizationManager.instance.GetLocalizedValueReplace("players_farm", "[Player Name]", farmName);
        farmTutPopup.SetActive(false);
    }

    public static int GetNumSegs(int lvl) {

        if (ABTestManager.TestingStages) {
            // Exclusive upper bound again: level 1 gives Range(4, 5), so 4 segments, and the bound
            // reaches 8 at level 12, giving 4 to 7.
            return Random.Range(4, Mathf.Clamp((int)(5f + instance.levelNumber * 0.25f), 5, 8));
        }

        // Level 5 gives (int)5.25 = 5 segments; the clamp keeps the result between 4 and 6.
        return Mathf.Clamp((int)(4f + instance.levelNumber * 0.25f), 4, 6);
    }

    public void GoToStart() {

        farmPregameUI.SetActive(false);
        // Stops any pan tween still running on the camera rig so it cannot fight the move to the
        // start road.
        DOTween.Kill(CameraPan.instance.transform);

        // The farm start leaves targets[0] unconsumed in Setup; it is consumed here only when the
        // camera arrives, and then play is allowed.
        CameraPan.instance.transform.DOMove(new Vector3(camStartPos.x, camStartPos.y, targets[0] - camOffset), 1f).OnComplete(() => {
            pregamePopup.SetActive(true);
            readyToPlay = true;

            lastTargetZ = targets[0];
            targets.RemoveAt(0);
        });

        CameraPan.instance.DisablePan();
    }

    bool hasStarted;

    void StartGame() {
        // Update calls this on the first shot; the flag makes the one-time UI cleanup run once per
        // scene.
        if (hasStarted) {
            return;
        }

        hasStarted = true;

        bestText.gameObject.SetActive(false);
        pregamePopup.SetActive(false);
        VoodooSauce.HideCrossPromo();
    }

    // Use this for initialization
    void Start() {

		// Caps rendering at 60 frames per second; tween timings and shootTimer run on real time
		// regardless.
		Application.targetFrameRate = 60;
        
        VoodooSauce.ShowGDPRBanner();

        // Spawns the queue before the UI setup below, since Setup also positions the camera that
        // the tall-screen adjustment then shifts.
        Setup();

        gameOverPopup.SetActive(false);
        completedPopup.SetActive(false);
        gameUI.SetActive(true);
        farmTutPopup.SetActive(false);
        menuUI.SetActive(false);

        if (!ABTestManager.TestingStages) {
            progressParent.SetActive(true);
            stageParent.SetActive(false);

            progressFill.fillAmount = 0f;
        } else {
            stageParent.SetActive(true);
            progressParent.SetActive(false);

            // Each stage is 122 UI units wide, e.g. 3 stages give a 366-wide background and 1
            // completed stage a 122-wide fill.
            stageBkground.sizeDelta = new Vector2(122 * stagesPerLevel, stageBkground.sizeDelta.y);
            stageFill.sizeDelta = new Vector2(122 * stagesCompleted, stageFill.sizeDelta.y);

            progressFill.fillAmount = 1f * stagesCompleted / stagesPerLevel;
        }

        int numSegs = GetNumSegs(levelNumber);
        // The overlay gets 40 units per segment, then is scaled back to 128 wide: 5 segments give
        // width 200 and scale 0.64.
        progressOverlay.sizeDelta = new Vector2(40 * numSegs, progressOverlay.sizeDelta.y);
        float newScale = 128f/(numSegs * 40f);
        progressOverlay.localScale = new Vector2(newScale, progressOverlay.localScale.y);


        currLvlText.text = LocalizationManager.instance.GetLocalizedValueReplace("level", "#", levelNumber.ToString());
        nextLvlText.text = (levelNumber + 1).ToString();

        scoreText.text = score.ToString("n0");

        bestText.gameObject.SetActive(true);
        int best = PlayerPrefs.GetInt("best", 0);
        bestText.text = LocalizationManager.instance.GetLocalizedValueReplace("best", "#", best.ToString("n0"));

        camAdjustment = new Vector3(0f, 0f, 0f);

        //ratio tall
        if (1f * Screen.height / Screen.width > 1.9f) {
            camAdjustment = new Vector3(0f, 0.7f, -0.4f);
        }

        cam.Translate(Vector3.up * camAdjustment.y);
        cam.Translate(Vector3.right * camAdjustment.x);
        cam.Translate(Vector3.forward * camAdjustment.z);

        // Saved after the adjustment so GoToStart returns the camera to the same adjusted height.
        camStartPos = cam.transform.position;

        // Shooting stays off until Setup's two-second Invoke, which matches the run-in tween of
        // the animals.
        canShoot = false;

        //start session
        VoodooSauce.OnGameStarted();

        if (startAtFarm) {
            //move camera from default to farm pregame position

            float farmTargetZ = instance.targets[instance.targets.Count - 1];

            if (ABTestManager.TestingCameraBehind) {
                CameraPan.instance.transform.position = new Vector3(cameraOffset.x, cameraOffset.y, farmTargetZ - cameraOffset.z);
            } else {
                // Outside the camera-behind variant the farm view sits one unit further right than
                // the play camera.
                CameraPan.instance.transform.position = new Vector3(cameraOffset.x + 1f, cameraOffset.y, farmTargetZ - cameraOffset.z);
            }

            CameraPan.instance.EnablePan();

            farmPregameUI.SetActive(true);
            pregamePopup.SetActive(false);

            RefreshUpgradeButton();

            VoodooSauce.HideCrossPromo();
        } else {

            farmPregameUI.SetActive(false);

            pregamePopup.SetActive(false);
            VoodooSauce.ShowCrossPromo();
            menuUI.SetActive(true);
            
            
        }

        // The cost text is filled on both branches, since the farm UI can also appear later from
        // Complete.
        upgradeButtonText.text = FarmController.instance.GetUpgradeCost().ToString();

        if (ABTestManager.TestingStarLane) {
            farmStar.SetActive(false);
        }
    }

    public void PlayGame() {
        pregamePopup.SetActive(true);
        menuUI.SetActive(false);

        readyToPlay = true;

        VoodooSauce.HideCrossPromo();
    }

    public void UpgradeFarm() {
        // Spends only when the stars cover the cost; the button state is refreshed either way.
        if (FarmController.instance.GetUpgradeCost() <= numStars) {
            numStars -= FarmController.instance.GetUpgradeCost();
            PlayerPrefs.SetInt("stars", numStars);
            FarmController.instance.Upgrade();
            
            upgradeButtonText.text = FarmController.instance.GetUpgradeCost().ToString();
            starText.text = numStars.ToString();
        }

        RefreshUpgradeButton();
    }

    void Setup() {

        // Each animal spawns 5 units behind the first target plus 0.5 per index, then runs in over
        // 2 s to its queue slot animalGap apart.
        for(int i = 0; i < numBalls; i++) {

            GameObject newBall;

            if (ABTestManager.TestingAnimalUnlocks) {

                // With animal unlocks on, the picked unlockable is recorded so Complete can credit
                // it with a rescue.
                List<AnimalUnlockManager.Unlockable> unlockedAnimals = AnimalUnlockManager.instance.GetUnlockedUnlockables();
                List<GameObject> animalModels = AnimalUnlockManager.instance.GetUnlockedAnimalModels();

                // The same random index selects both the model and its unlockable, so the two
                // lists are expected to line up.
                int ri = Random.Range(0, animalModels.Count);

                unlockables.Add(unlockedAnimals[ri]);

                newBall = Instantiate(animalModels[ri], new Vector3(0f, 0.055f, targets[0] - 0.5f * i - 5f), Quaternion.identity);
            } else {
                newBall = Instantiate(ballModels[Random.Range(0, ballModels.Count)], new Vector3(0f, 0.055f, targets[0] - 0.5f*i - 5f), Quaternion.identity);
            }

            newBall.transform.DOMoveZ(targets[0] - animalGap * i, 2f).OnComplete(() => {
                newBall.GetComponent<Animator>().SetTrigger("Idle");
            });

            balls.Add(newBall);

            AnimateRun(newBall);
        }

        canShoot = false;
        // Shooting resumes as the two-second run-in tween ends.
        Invoke("CanShootTrue", 2f);

        cam.transform.position = new Vector3(cameraOffset.x, cameraOffset.y, targets[0] - cameraOffset.z);
        // camOffset starts equal to the configured camera distance, so later moves keep the camera
        // at the same offset.
        camOffset = cameraOffset.z;

        // At the farm start GoToStart consumes the first target later, so it is removed here only
        // on the direct start.
        if (!startAtFarm) {
            lastTargetZ = targets[0];
            targets.RemoveAt(0);
        }

        if (ABTestManager.TestingStages) {
            // Shows at most 30 of the rescued animals to keep the decoration bounded.
            AddAnimalsToFarm(Mathf.Min(30, numAnimalsInFarm));
        }
    }

    public void ReportScore() {
        // Counted even after game over, since animals can still be crossing; score, popup, haptics
        // and sound only run while playing.
        numBallsAcross++;

        if (!isGameOver) {
            // Each crossing scores the level number, e.g. +4 on level 4.
            score += levelNumber;
            InitText("+" + levelNumber.ToString(), -125f);


            if (SettingsController.hapticEnabled) {
                iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactLight);
            }

            if (hasSounds) {
                if (SettingsController.soundOn) {
                    // Pitch rises 0.03 per animal across the road: 10 animals give 1.05, and from
                    // 27 onward it stays at the 1.55 cap.
                    scoreSound.pitch = 0.75f + Mathf.Min(0.8f, numBallsAcross * 0.03f);
                    scoreSound.Play();
                }
            }
        }
    }

    /// <summary>
    /// Inserting at the front puts the added animal first in the queue when ballIdx wraps to 0.
    /// </summary>
    public void AddBall(GameObject b) {
        balls.Insert(0, b);
    }

    void InitStarPopup() {

        GameObject go = Instantiate(starPopupPrefab);
        // Passing false keeps the prefab's local layout instead of its world position when
        // parenting to the canvas.
        go.transform.SetParent(canvas, false);
        go.transform.localScale = Vector3.one;

        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(0f, -200);

        // Flies from (0,-200) toward (90,-40) in 0.75 s and is destroyed on arrival; the fade
        // covers 0.5 to 0.75 s, so it is gone visually first.
        DOTween.To(() => { return rt.anchoredPosition; }, x => rt.anchoredPosition = x, new Vector2(90f, -40f), 0.75f).OnComplete(() => {
            Destroy(go);
        });

        go.GetComponent<CanvasGroup>().DOFade(0f, 0.25f).SetDelay(0.5f);
    }

    void InitText(string s, float startY) {
        GameObject go = Instantiate(textPopupPrefab);
        go.transform.SetParent(canvas, false);
        go.transform.localScale = Vector3.one;

        RectTransform rt = go.GetComponent<RectTransform>();
        Text t = go.GetComponent<Text>();

        rt.anchoredPosition = new Vector2(0f, startY);

        // The text rises 50 units over 1 s; the colour fade runs from 0.7 to 1.0 s, so it is clear
        // when destroyed.
        DOTween.To(() => { return rt.anchoredPosition; }, x => rt.anchoredPosition = x, new Vector2(0f, startY + 50), 1f).OnComplete(() => {
            Destroy(go);
        });

        t.DOColor(Color.clear, 0.3f).SetDelay(0.7f);

        t.text = s;
    }

    void AddAnimalsToFarm(int n) {
        for (int i = 0; i < n; i++) {

            GameObject ball = Instantiate(ballModels[Random.Range(0, ballModels.Count)]);
            
            // Each decoration lands in a band from 8.5 to 5.0 units behind lastSeg, within 2 units
            // of centre on x.
            Vector3 newPos = new Vector3(0f, 0f, lastSeg.position.z - 8.5f) + Vector3.forward * 3.5f*Random.value
                                + Vector3.right * Random.Range(-2f, 2f);

            ball.transform.position = newPos;
            ball.transform.eulerAngles = new Vector3(0f, 180f, 0f);

            // Parenting to lastSeg makes the decorations move with that segment.
            ball.transform.parent = lastSeg;


            // Turning off Ball and the collider and removing the Rigidbody keeps these copies out
            // of gameplay and physics.
            ball.GetComponent<Ball>().enabled = false;
            ball.GetComponent<Collider>().enabled = false;
            Destroy(ball.GetComponent<Rigidbody>());
        }
    }

    public void MakeGameOver() {

        // Ends play once; later calls, e.g. from further hits, do nothing until a revive clears
        // isGameOver.
        if (isGameOver) {
            return;
        }

        print("make game over");

        isGameOver = true;
        // Stops any camera tween so an in-progress move to the next road does not run under the
        // game-over screen.
        DOTween.Kill(cam.transform);

        if (!ABTestManager.TestingStages) {
            gameUI.SetActive(false);
        } else {
            scoreText.gameObject.SetActive(false);
        }

        gameOverScore.text = score.ToString("n0");

        int best = PlayerPrefs.GetInt("best", 0);
        if (score > best) {
            best = score;
            PlayerPrefs.SetInt("best", best);
        }

        gameOverBest.text = LocalizationManager.instance.GetLocalizedValueReplace("best", "#", best.ToString("n0"));

        Invoke("ShowGameOverPopup", 0.5f);
        bestText.gameObject.SetActive(false);

		//end session
		VoodooSauce.OnGameFinished(false, score);

        // Copies are taken before zeroing so a revive can put score, stage count and farm animals
        // back as they were.
        scoreBeforeGameOver = score;
        stagesCompletedBeforeGameOver = stagesCompleted;
        score = 0;
        stagesCompleted = 0;

        if (SettingsController.hapticEnabled) {
            iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.Failure);
        }

        // Clearing this makes the next load of the scene skip the farm view and open at the menu.
        startAtFarm = false;

        // Offers a revive only when a rewarded video is ready and none was used this scene.
        if (VoodooSauce.IsRewardedVideoAvailable() && !hasRevived) {
            reviveButton.SetActive(true);
        } else {
            reviveButton.SetActive(false);
        }

        // Resets the countdown that Update shows and uses to hide the revive button.
        reviveTimer = 5f;

        numAnimalsInFarmBeforeGameOver = numAnimalsInFarm;
        numAnimalsInFarm = 0;

        // Reports the saved copy, since score itself has already been zeroed.
        Social.ReportScore(scoreBeforeGameOver, "animalrescue.bestscore", ReportScoreCallback);

        if (hasSounds) {
            if (SettingsController.soundOn) {
                gameOverSound.Play();
            }
        }

        if (LocalizationManager.instance.GetCurrentLanguage() == "en" && ABTestManager.TestingTryAgainButton) {
            // The localized-text component is turned off so it does not replace the custom English
            // label.
            retryButtonText.GetComponent<LocalizedText>().enabled = false;

            retryButtonText.text = "Try again";
        }
    }

    void ReportScoreCallback(bool success) {
        if (success) {
            print("score submission sucessfull");
        } else {
            print("score submission failed");
        }
    }

    void ShowGameOverPopup() {
        gameOverPopup.SetActive(true);
    }

    public void NearMiss() {
        string nearMiss = LocalizationManager.instance.GetLocalizedValue("near_miss");
        // A near miss is worth ten crossings, e.g. +30 on level 3; the score label updates when
        // the next shot's tween completes.
        InitText(nearMiss + "\n+" + (10*levelNumber).ToString(), -200f);
        score += 10 * levelNumber;

        if (SettingsController.hapticEnabled) {
            iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactMedium);
        }
    }

    public void Complete() {

        // Shares isGameOver with MakeGameOver, so whichever ends the run first blocks the other.
        if (isGameOver) {
            return;
        }

        isGameOver = true;

        completedPopup.SetActive(true);

        if (!ABTestManager.TestingStages) {
            
            if (ABTestManager.TestingAnimalUnlocks) {
                AnimalUnlockManager.instance.ReportNewLevel(levelNumber + 1);
            }

            // Finishing level 1 opens farm naming first; the new-animal popup is only checked on
            // other levels.
            if (levelNumber == 1 && !ABTestManager.TestingNoFarmNaming) {
                farmTutPopup.SetActive(true);                
            } else if (ABTestManager.TestingAnimalUnlocks) {
                //check if new unlock message exists
                if (AnimalMenu.instance.ConditionalShowNewAnimalPopup()) {
                    //refresh animal menu to reflect new unlock
                    AnimalMenu.instance.Refresh();
                }
            }

            // Without stages a completed road run is a whole level, so the level advances and is
            // saved at once.
            levelNumber++;
            PlayerPrefs.SetInt("levelNumber", levelNumber);

            stageParentComplete.SetActive(false);
            farmNameParent.SetActive(true);

            if (LocalizationManager.instance.GetCurrentLanguage() == "en") {
                completedText.text = "You rescued " + balls.Count + " animals!";
            } else {
                completedText.text = string.Empty;
            }

        } else {

            farmNameParent.SetActive(false);
            stageParentComplete.SetActive(false);

            // The stage fill tweens from 122 x current stages to one stage more, so completing
            // stage 2 of 3 grows it from 122 to 244 over 1.5 s.
            int xSize = 122 * stagesCompleted;

            DOTween.To(() => { return xSize; }, x => xSize = x, 122 * (1+stagesCompleted), 1.5f).OnUpdate(() => {
                stageFill.sizeDelta = new Vector2(xSize, stageFill.sizeDelta.y);
                });

            numAnimalsInFarm += balls.Count;

            // Incremented after the tween's end value is captured, so fill and text show the new
            // count, e.g. 2/3.
            stagesCompleted++;
            progressFill.fillAmount = 1f * stagesCompleted / stagesPerLevel;

            if (LocalizationManager.instance.GetCurrentLanguage() == "en") {
                completedText.text = "Stage " + stagesCompleted + "/" + stagesPerLevel + " Completed";
            } else {
                completedText.text = stagesCompleted + "/" + stagesPerLevel;
            }

            // Finishing the last stage resets the count, saves the next level and rolls a new
            // stage count for it.
            if (stagesCompleted >= stagesPerLevel) {
                if (levelNumber == 1 ) {
                    farmTutPopup.SetActive(true);
                }

                stagesCompleted = 0;
                levelNumber++;
                PlayerPrefs.SetInt("levelNumber", levelNumber);
                stagesPerLevel = GetStagesPerLevel();

                // Farm decoration counts only the current level, so it starts empty again.
                numAnimalsInFarm = 0;
            }
        }

        //end session
        VoodooSauce.OnGameFinished(true, score);

        CameraPan.instance.EnablePan();
        farmPregameUI.SetActive(true);

        // The next reload opens at the menu instead of the farm.
        startAtFarm = false;

        RefreshUpgradeButton();

        // balls.Count includes freed cage animals, so the tiny-loops variant carries a grown queue
        // into the next stage.
        lastNumBalls = balls.Count;

        if (ABTestManager.TestingAnimalUnlocks) {
            for (int i = 0; i < unlockables.Count; i++) {
                // Every animal picked in Setup gets one rescue credited.
                unlockables[i].AddNumSaved(1);
            }
        }
    }

    void RefreshUpgradeButton() {
        // Kills the previous pulse and resets its scale first; otherwise a second infinite
        // sequence would stack on the same transform.
        if (upgradeButtonSeq != null) {
            upgradeButtonSeq.Kill();
            upgradeButton.transform.localScale = Vector3.one;
        }

        // At the maximum upgrade the button is hidden; otherwise it pulses when affordable and is
        // disabled when not.
        if (FarmController.instance.upgradeNumber >= FarmController.instance.GetMaxUpgradeNumber()) {
            upgradeButton.gameObject.SetActive(false);
        } else if (numStars >= FarmController.instance.GetUpgradeCost()) {
            upgradeButton.interactable = true;

            upgradeButtonSeq = DOTween.Sequence();
            upgradeButton.transform.localScale = Vector3.one;
            upgradeButtonSeq.Append(upgradeButton.transform.DOScale(Vector3.one * 1.15f, 0.5f));
            upgradeButtonSeq.Append(upgradeButton.transform.DOScale(Vector3.one, 0.5f));
            // -1 loops forever: the button scales to 1.15 and back, 0.5 s each way, until the next
            // refresh kills it.
            upgradeButtonSeq.SetLoops(-1);
        } else {
            upgradeButton.interactable = false;
        }
    }

    public void Shoot() {
        // Captured in locals because the completion callback runs later, after ballIdx has moved
        // on.
        GameObject ball = balls[ballIdx];

        int bIdx = ballIdx;

        lastRoad = roads[0];

        // Each animal stops one gap behind the previous one, e.g. index 3 with a 0.4 gap stops 1.2
        // short of the target.
        float stopZ = targets[0] - ballIdx*animalGap;

        if (targets.Count == 1) {
            // On the final road every animal uses the same stop point, set by the queue length,
            // then wanders off from there.
            stopZ = targets[0] - (balls.Count-1)*animalGap + 0.5f;
        }

        // Duration is distance over speed, so movement is constant: 2 units at speed 5 take 0.4 s.
        float t = (stopZ - balls[ballIdx].transform.position.z) / shootSpeed;

        bool isFinalRoad = (targets.Count == 1);

        balls[ballIdx].transform.DOMoveZ(stopZ, t).SetEase(Ease.Linear).OnComplete(() => {

            ball.GetComponent<Animator>().SetTrigger("Idle");

            if (isFinalRoad) {
                // A random spot up to 3.5 ahead and 2 to either side; walking at 2 units per
                // second sets the time before the animal turns and jumps.
                Vector3 lookTarget = balls[bIdx].transform.position + Vector3.forward*3.5f*Random.value
                                + Vector3.right * Random.Range(-2f, 2f);

                float lookT = (lookTarget - balls[bIdx].transform.position).magnitude / 2f;

                balls[bIdx].transform.DOLookAt(lookTarget, 0.1f);

                balls[bIdx].transform.DOMove(lookTarget, lookT).OnComplete(() => {
                    ball.transform.DORotate(new Vector3(0f, 180f, 0f), 0.5f);
                    ball.GetComponent<Animator>().SetTrigger("Jump");
                });

            } else if (bIdx != balls.Count - 1 ) {
                //turn around!
                ball.transform.DORotate(new Vector3(0f, 180f, 0f), 0.5f);
                
            } else if(targets.Count > 0) {
                //last ball: all balls turn around

                for (int i = balls.Count - 2; i >= 0; i--) {
                    // Kills each earlier animal's turn tween, then rotates it back forward,
                    // staggered 0.12 s apart starting with the animal just before the last.
                    balls[i].transform.DOKill();
                    balls[i].transform.DORotate(Vector3.zero, 0.35f).SetDelay((balls.Count - i - 2) * 0.12f);
                }

            } else if (targets.Count == 0) {
                // Cheers all animals with staggered jump triggers.
                StartCoroutine(AllAnimalsJump());
            }

            scoreText.text = score.ToString("n0");
        });

        AnimateRun(balls[ballIdx]);

        // The remaining queue shuffles forward one gap per shot, taking exactly the time until the
        // next shot is allowed.
        for (int i = ballIdx + 1; i < balls.Count; i++) {
            balls[i].transform.DOMoveZ(balls[i].transform.position.z + animalGap, shotDelay).SetEase(Ease.Linear);
        }

        ballIdx++;

        // Once all have been sent, shooting stops until the camera reaches the next road.
        if (ballIdx >= balls.Count) {
            ballIdx = 0;
            canShoot = false;

            if (targets.Count == 1) {
                // The final road frames the whole group: 8 animals at 0.4 give a 7.95 offset.
                camOffset = (balls.Count * animalGap) + 4.75f;
            } else {
                camOffset = cameraOffset.z;
            }

            // Longer queues wait longer for their last turn-arounds, but the camera move never
            // lasts less than 1 s.
            float moveDelay = balls.Count * 0.12f;

            if (targets.Count == 1) {
                moveDelay = 0.5f;
            }

            // The move starts 0.5 s after the last shot; the road change happens only when it
            // finishes.
            cam.transform.DOMoveZ(targets[0] - camOffset, Mathf.Max(1f, moveDelay)).SetDelay(0.5f).OnComplete(() => {

                lastTargetZ = targets[0];

                targets.RemoveAt(0);
                roads.RemoveAt(0);

                lastWasCage = false;

                if (targets.Count == 0) {
                    Complete();
                } else {
                    // A caged road lifts the cage, faces the freed animal forward and adds it at
                    // the front of the queue, so it is sent first.
                    if (roads[0].cage != null) {
                        roads[0].cage.transform.DOMoveY(15f, 3f); // unlocked cage animal victory pose
                        roads[0].savedAnimal.transform.DORotate(new Vector3(0f, 0f, 0f), 0.5f).SetDelay(0.1f);
                        balls.Insert(0, roads[0].savedAnimal);
                        // Shooting resumes after 0.6 s so the freed animal's 0.5 s turn, delayed
                        // 0.1 s, finishes first.
                        Invoke("CanShootTrue", 0.6f);

                        lastWasCage = true;
                    } else {
                        canShoot = true;
                    }
                }

                numCompleted++;

                if (!ABTestManager.TestingStages) {
                    progressFill.fillAmount = 1f * numCompleted / Spawner.targetNumSegs;
                }

                // Resetting the crossing count per road keeps the score pitch and revive start
                // point tied to the current road.
                numBallsAcross = 0;
            });
        }
    }

    IEnumerator AllAnimalsJump() {
        yield return new WaitForSeconds(0.25f);

        // Triggers jumps one animal at a time, 0.15 s apart, after a 0.25 s pause.
        for (int i = 0; i < balls.Count; i++) {
            balls[i].GetComponent<Animator>().SetTrigger("Jump");
            yield return new WaitForSeconds(0.15f);
        }
    }

    void AnimateRun(GameObject animal) {
        Animator anim = animal.GetComponent<Animator>();

        // Every locomotion trigger the animator defines is set, so a model with several of them
        // receives each one.
        for(int i = 0; i < anim.parameters.Length; i++) {
            if(anim.parameters[i].name == "Run") {
                anim.SetTrigger("Run");
            } else if(anim.parameters[i].name == "Fly") {
                anim.SetTrigger("Fly");
            } else if(anim.parameters[i].name == "Walk") {
                anim.SetTrigger("Walk");
            }
        }
    }

    public void ReviveRVCallback(bool completedRV) {
        if (completedRV) {

            float cageAdjustment = 0f;

            // After a cage road the freed animal sits one gap ahead of the line, so the queue is
            // shifted forward to match.
            if (lastWasCage) {
                cageAdjustment = animalGap;
            }
 

            // Only animals that had not crossed are put back, lined up from lastTargetZ one gap
            // apart: with 2 across, index 4 goes to lastTargetZ - 0.8.
            for(int i = numBallsAcross; i < balls.Count; i++) {
                balls[i].transform.DOKill();
                balls[i].transform.position = new Vector3(0f, balls[i].transform.position.y, lastTargetZ - ((i - numBallsAcross) * animalGap) + cageAdjustment);
                balls[i].GetComponent<Animator>().SetTrigger("Idle");
                balls[i].transform.eulerAngles = Vector3.zero;
                balls[i].GetComponent<Ball>().Revive();
            }

            roads[0].ClearSpawned();



            // Snaps the camera back to the current road at the offset it had, cancelling any
            // partial move.
            cam.position = new Vector3(cam.position.x, cam.position.y, lastTargetZ - camOffset);

            // Shooting resumes with the first animal that has not crossed.
            ballIdx = numBallsAcross;
            isGameOver = false;

            gameUI.SetActive(true);
            gameOverPopup.SetActive(false);

            canShoot = true;

            hasRevived = true;

            // MakeGameOver zeroed score, stagesCompleted and numAnimalsInFarm, so all three are
            // restored from the copies saved there.
            score = scoreBeforeGameOver;
            stagesCompleted = stagesCompletedBeforeGameOver;
            numAnimalsInFarm = numAnimalsInFarmBeforeGameOver;

            scoreText.gameObject.SetActive(true);
            scoreText.text = score.ToString("n0");
            stageFill.sizeDelta = new Vector2(122 * stagesCompleted, stageFill.sizeDelta.y);
        } else {
            // A declined or failed video removes the revive offer.
            reviveButton.SetActive(false);
        }
    }

    public void Revive() {
        VoodooSauce.ShowRewardedVideo(ReviveRVCallback);
    }

    public void Retry() {
		VoodooSauce.ShowInterstitial(InterstitialCompleteCallback); 
        // The scene reloads right after the interstitial is requested, without waiting for its
        // callback.
        SceneManager.LoadScene("PlayScene");
    }
    private void InterstitialCompleteCallback()
    {
    }

    void CanShootTrue() {
        canShoot = true;
    }

    float shootTimer;

    void Update() {

        // Held input fires repeatedly, at most once per shotDelay, and only when shooting is
        // allowed, play is on and the start popup has been passed.
        if(Input.GetMouseButton(0) && canShoot && !isGameOver && shootTimer <= 0f && readyToPlay) {

            if (!hasStarted) {
                StartGame();
            }

            Shoot();
            // Sets the cooldown that the subtraction below counts down each frame.
            shootTimer = shotDelay;
        }

        shootTimer -= Time.deltaTime;

        if (isGameOver) {
            reviveTimer -= Time.deltaTime;

            // Rounds up, so the label shows 5 down to 1 and then 0 just before the button hides.
            reviveTimerText.text = Mathf.CeilToInt(reviveTimer).ToString();

            if (reviveTimer < 0f) {
                reviveButton.SetActive(false);
            }
        }
    }

    #region AB_TEST
    /// <summary>
    /// Static, so the animal count from the last completed stage reaches the next scene's Awake.
    /// </summary>
    public static int lastNumBalls = 5;

    int numBallsInRow;

    /// <summary>
    /// Copies taken in MakeGameOver before zeroing, used by ReviveRVCallback to restore progress.
    /// </summary>
    int scoreBeforeGameOver;
    int stagesCompletedBeforeGameOver;
    int numAnimalsInFarmBeforeGameOver;

    #endregion

}
