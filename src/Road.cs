/*
 * Builds one road segment and then keeps traffic moving across it. SetNumLanes must run first. It
 * sizes and places the segment, lays out lanes, grass, props, an optional animal cage and a train
 * track or river, and registers a target z and the road with GameController. It also fills three
 * per-lane lists (spawn timers, speeds and large-vehicle flags) that share one index. Update
 * counts those timers down, and each Spawn method instantiates a mover and tweens it across with
 * DOTween. Movers are kept in `spawned` until their tween ends or ClearSpawned destroys them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class Road : MonoBehaviour
{

    /// <summary>
    /// Static, so it counts cages over every Road instance. Reset does not clear it. Each cage ever
    /// added makes later segments longer by one animal gap.
    /// </summary>
    public static int numBalls;
    public GameObject obstacle;
    public List<GameObject> obstacles;
    public List<GameObject> obstaclesLarge;
    public List<GameObject> newObstacles;
    public List<GameObject> newObstaclesLarge;
    public GameObject lanePrefab;
    public GameObject stripedLine;
    public GameObject line;
    public GameObject cagePrefab;
    public GameObject cage;
    public GameObject savedAnimal;
    public GameObject grassCubePrefab;
    public List<GameObject> props;
    public GameObject scorerPrefab;
    public GameObject trainTrackPrefab;
    public GameObject trainPrefab;
    public GameObject starPrefab;
    public GameObject logPrefab;
    public GameObject riverPrefab;
    public Vector3 propOffset = Vector3.zero;
    public bool shouldRotateProp;

    GameObject lane;

    public int numLanes;
    /// <summary>
    /// The per-lane lists speeds, spawnTimers and largeObstacles are appended together in
    /// SetNumLanes, so index i in each refers to the same lane.
    /// </summary>
    List<float> speeds = new List<float>();

    List<GameObject> spawned = new List<GameObject>();
    List<float> spawnTimers = new List<float>();
    List<bool> largeObstacles = new List<bool>();

    bool hasTrain;
    bool hasStars;
    bool hasRiver;

    float centerLane;

    /// <summary>
    /// Counts SetNumLanes calls since the last Reset. It is used so that the first segment after a
    /// Reset never gets a cage.
    /// </summary>
    private static int numSegs = 0;

    /// <summary>
    /// Decides which lane parity spawns from the left: lanes with i % 2 == dir move left to right.
    /// Start sets it to 1 with about 70% chance.
    /// </summary>
    private int dir = 0;

    private void Start()
    {
        if (UnityEngine.Random.value > 0.3f) {
            dir = 1;
        }
    }

    /// <summary>
    /// Clears only the segment counter and leaves numBalls unchanged.
    /// </summary>
    public static void Reset() {
        numSegs = 0;
    }

    /// <summary>
    /// Returns the segment's z length so the caller can advance startZ. For river roads the
    /// returned value is 2 more than the height used to size this object.
    /// </summary>
    public float SetNumLanes(int num, float startZ, bool train = false, bool stars = false, bool river = false) {
        // A river always gets two spawn rows, which become log rows in Update.
        if (river) {
            num = 2;
        }

        hasRiver = river;

        numSegs++;
        numLanes = num;
        hasTrain = train;
        hasStars = stars;

        bool wantsCage = false;

        float animalGap = GameController.instance.GetAnimalGap();

        if (ABTestManager.TestingTinyLoops) {
            // numSegs has already been incremented, so numSegs > 1 excludes the first segment
            // after a Reset. This variant also needs the previous run's ball count below 25 and
            // uses a 75% chance instead of 50%.
            if (UnityEngine.Random.value < 0.75f && numSegs > 1 && GameController.lastNumBalls < 25) {
                numBalls++;
                wantsCage = true;
            }
        }
        else {
            if (UnityEngine.Random.value < 0.5f && numSegs > 1) {
                numBalls++;
                wantsCage = true;
            }
        }

        bool shouldUseTrucksAndBuses = true;

        if (ABTestManager.TestingNoBuses) {
            shouldUseTrucksAndBuses = false;
        }

        // For rivers this loop still runs with num 2, which creates the two log rows before num is
        // zeroed for layout below.
        for (int i = 0; i < num; i++) {
            spawnTimers.Add(UnityEngine.Random.Range(0f, 2f));

            if (ABTestManager.TestingGameplaySpeedAndDifficultyIncrease) {
                
                // The cap on the random speed grows by 0.02 per level up to a clamp. For example,
                // at level 20 the default branch gives 1.7 + 0.4 = 2.1, so speed is drawn from
                // [1.6, 2.1].
                float extraSpeed = Mathf.Clamp(1.75f + GameController.instance.levelNumber / 50f, 1.75f, 2.8f);
                speeds.Add(UnityEngine.Random.Range(1.65f, extraSpeed));
            }
            else if (ABTestManager.TestingHarderBalancing) {
                // Adds up to 0.2 to the speed cap on the first lanes, shrinking by 0.05 per lane:
                // 0.2, 0.15, 0.1, 0.05, then 0.
                float addition = Mathf.Max(0, 0.2f - (i * 0.05f));

                float extraSpeed = Mathf.Clamp(1.7f + GameController.instance.levelNumber / 50f, 1.7f, 2.6f);
                speeds.Add(UnityEngine.Random.Range(1.6f, extraSpeed + addition));
            }
            else {
                float extraSpeed = Mathf.Clamp(1.7f + GameController.instance.levelNumber / 50f, 1.7f, 2.4f);
                speeds.Add(UnityEngine.Random.Range(1.6f, extraSpeed));
            }

            bool shouldBeBigTruckOrBus = false;

            // Chance of a big vehicle from level 6 is 0.1 plus 0.004 per level beyond 6, capped at
            // 0.2. Level 31 gives (31 - 6) / 250 = 0.1, so 0.2.
            float increase = Mathf.Clamp((GameController.instance.levelNumber - 6) / 250f, 0f, 0.1f);

            if (GameController.instance.levelNumber >= 6 && UnityEngine.Random.value < 0.1f + increase && shouldUseTrucksAndBuses) {
                shouldBeBigTruckOrBus = true;
            }

            largeObstacles.Add(shouldBeBigTruckOrBus);
        }

        
        // Zeroing num makes the river segment have no lane width, so no road strip, lines or
        // tracks are laid, but the two spawn rows remain.
        if (river) {
            num = 0;
        }

        float LaneLength = num * 0.5f;

        // The segment is half a unit, plus 0.5 per lane, plus one animal gap per cage counted so
        // far. For example, 3 lanes, numBalls 2 and a gap of 1 give 0.5 + 1.5 + 2 = 4.
        float laneHeight = (0.5f + LaneLength + numBalls * animalGap);

        transform.position = new Vector3(0f, 0f, startZ + laneHeight / 2f);

        float cageOffset = 0f;

        // The z scale is divided by 10, which fits a mesh 10 units long (for example a default
        // plane) to laneHeight.
        transform.localScale = new Vector3(1.75f, 1f, laneHeight / 10f);

        // The lane strip sits at the far (+z) end of the segment. With startZ 0 and laneHeight 4
        // the segment centre is 2, and with LaneLength 1.5 centerLane is 2 + 2 - 0.75 = 3.25, so
        // the lanes span 2.5 to 4.
        centerLane = transform.position.z + laneHeight / 2f - LaneLength / 2f;

        // Only plain roads get the asphalt strip. The later lane-line block uses `lane` under the
        // same condition.
        if (!hasTrain && !river) {
            lane = Instantiate(lanePrefab);
            lane.transform.localScale = new Vector3(LaneLength, 0.1f, 17.5f);
            lane.transform.position = new Vector3(0f, 0f, centerLane);
            lane.transform.parent = transform;
        }
        
        
        if (grassCubePrefab != null) {
            GameObject leftGrass = Instantiate(grassCubePrefab, new Vector3(4.6f, 0.05f, startZ + laneHeight/2f - LaneLength/2f), Quaternion.identity);
            GameObject rightGrass = Instantiate(grassCubePrefab, new Vector3(-4.6f, 0.05f, startZ + laneHeight/2f - LaneLength/2f), Quaternion.identity);

            // The texture repeat count along z is truncated to a whole number, while the cube's z
            // scale below keeps the fractional length.
            leftGrass.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(10, (int)(laneHeight - LaneLength - 0.25f));
            rightGrass.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(10, (int)(laneHeight - LaneLength - 0.25f));

            leftGrass.transform.localScale = new Vector3(8.125f, 0.15f, laneHeight - LaneLength - 0.25f);
            rightGrass.transform.localScale = new Vector3(8.125f, 0.15f, laneHeight - LaneLength - 0.25f);
        }

        // Scales the V repeat by the segment's z/x aspect so texels stay square as the segment
        // grows longer.
        GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(3.0f, 3.0f * (transform.localScale.z/transform.localScale.x));

        if (props.Count > 0) {
            if (UnityEngine.Random.value > 0.40f) {
                GameObject g1 = Instantiate(props[UnityEngine.Random.Range(0, props.Count)]);
                g1.transform.position = new Vector3(-1.5f, 0f, startZ + laneHeight/2f - LaneLength/2f);
                g1.transform.localScale = Vector3.one;
            }

            if (UnityEngine.Random.value > 0.40f) {
                GameObject g1 = Instantiate(props[UnityEngine.Random.Range(0, props.Count)]);
                g1.transform.position = new Vector3(1.5f, 0f, startZ + laneHeight/2f - LaneLength/2f);
                g1.transform.localScale = Vector3.one;
                // The negative x scale mirrors the right-hand prop relative to the left one.
                g1.transform.localScale = new Vector3(-1f, 1f, 1f);
            }
        }

        if (wantsCage) {
            // The cage sits just before the lanes begin, 0.45 short of the lane strip's near edge.
            // The animal is placed 0.5 short of that edge.
            cage = Instantiate(cagePrefab, new Vector3(0f, 0f, transform.position.z + laneHeight/2f - LaneLength - 0.45f), Quaternion.identity);

            // Pushes this segment's target back by one animal gap, so the stop point lies in front
            // of the caged animal rather than at it.
            cageOffset = animalGap;

            GameObject randomAnimal;

            if (ABTestManager.TestingAnimalUnlocks) {
                List<GameObject> unlockedAnimals = AnimalUnlockManager.instance.GetUnlockedAnimalModels();
                randomAnimal = Instantiate(unlockedAnimals[UnityEngine.Random.Range(0, unlockedAnimals.Count)], new Vector3(0f, 0.055f, transform.position.z + laneHeight/2f - LaneLength - 0.5f), Quaternion.identity);
            }
            else {
                randomAnimal = Instantiate(GameController.instance.ballModels[UnityEngine.Random.Range(0, GameController.instance.ballModels.Count)], new Vector3(0f, 0.055f, transform.position.z + laneHeight/2f - LaneLength - 0.5f), Quaternion.identity);
            }
            
            randomAnimal.transform.eulerAngles = new Vector3(0f, 180f, 0f);
            savedAnimal = randomAnimal;
        }

        // The z position GameController gets as this segment's target: 0.5 before the lanes start,
        // minus the cage offset.
        float targetZ = transform.position.z + laneHeight/2f - LaneLength - 0.5f - cageOffset;

        GameController.instance.targets.Add(targetZ);
        GameController.instance.roads.Add(this);

        if (!hasTrain && !river) {
            GameObject leftLine = Instantiate(line);
            GameObject rightLine = Instantiate(line);

            leftLine.transform.position = new Vector3(0, 0.051f, lane.transform.position.z + LaneLength/2f - 0.02f);
            rightLine.transform.position = new Vector3(0, 0.051f, lane.transform.position.z - LaneLength/2f + 0.02f);

            // Striped dividers go between lanes at 0.5 spacing, so n lanes get n - 1 stripes
            // between the two solid edge lines.
            for (int i = 1; i < num; i++) {
                GameObject sLine = Instantiate(stripedLine);
                sLine.transform.position = new Vector3(0f, 0.051f, lane.transform.position.z - LaneLength/2f + 0.5f * i);
                
            }
        }
        else {
            // One track per lane at 0.5 spacing, starting 0.25 into the strip. River segments
            // reach this branch with num 0, so they lay no track.
            for (int i = 0; i < num; i++) {
                Instantiate(trainTrackPrefab, new Vector3(0, 0f, transform.position.z + laneHeight / 2f - LaneLength + 0.25f + i * 0.5f), Quaternion.identity);
            }
        }

        if (hasStars) {
            StarController.ResetStars();
            // Places one star per counted ball, in a row along x at 0.75 spacing on the centre
            // lane, after clearing StarController's previous set.
            for (int i = 0; i < numBalls; i++) {
                GameObject star = Instantiate(starPrefab, new Vector3(i * 0.75f, 0.2f, centerLane), Quaternion.identity);
                StarController.AddStar(star);
            }
        }

        if (river) {
            Instantiate(riverPrefab, new Vector3(0f, 0f, transform.position.z + laneHeight / 2f + 0.5f), Quaternion.identity);
        }

        // This extra 2 is added only after the scorer's position is computed below, which raises
        // it to the river's far edge. It is also included in the returned height.
        if (river) {
            laneHeight += 2f;
        }

        Instantiate(scorerPrefab, new Vector3(0f, 0f, transform.position.z + laneHeight/2f), Quaternion.identity);

        return laneHeight;
    }
    

    private void SpawnObstacleLargeLeft(int idx) {
        GameObject g;

        // Centres the rows on centerLane at 0.5 spacing. With 3 timers the offset is -0.5 + idx *
        // 0.5, giving -0.5, 0 and 0.5.
        float increment = -((0.5f * (spawnTimers.Count - 1))/2f) + (idx * 0.5f);
        
        if (ABTestManager.TestingNewCars) {
            g = Instantiate(newObstaclesLarge[UnityEngine.Random.Range(0, newObstaclesLarge.Count)], new Vector3(-5f, 0.05f, centerLane + increment), Quaternion.identity);
            // The new and old vehicle prefab sets get opposite yaw for the same direction of
            // travel.
            g.transform.eulerAngles = new Vector3(0f, 90f, 0f);
        }
        else {
            g = Instantiate(obstaclesLarge[UnityEngine.Random.Range(0, obstaclesLarge.Count)], new Vector3(-5f, 0.05f, centerLane + increment), Quaternion.identity);
            g.transform.eulerAngles = new Vector3(0f, -90f, 0f);
        }

        // Large vehicles cross the 10 units in a fixed 6 s, ignoring the lane's drawn speed. On
        // completion the object removes itself from `spawned` before being destroyed.
        g.transform.DOMoveX(5f, 6f).OnComplete(() => {
            spawned.Remove(g);
            Destroy(g);
        }).SetEase(Ease.Linear);

        spawned.Add(g);
    }

    private void SpawnObstacleLargeRight(int idx) {
        GameObject g;

        float increment = -((0.5f * (spawnTimers.Count - 1))/2f) + (idx * 0.5f);

        if (ABTestManager.TestingNewCars) {
            g = Instantiate(newObstaclesLarge[UnityEngine.Random.Range(0, newObstaclesLarge.Count)], new Vector3(5f, 0.05f, centerLane + increment), Quaternion.identity);
            g.transform.eulerAngles = new Vector3(0f, -90f, 0f);
        }
        else {
            g = Instantiate(obstaclesLarge[UnityEngine.Random.Range(0, obstaclesLarge.Count)], new Vector3(5f, 0.05f, centerLane + increment), Quaternion.identity);
            g.transform.eulerAngles = new Vector3(0f, 90f, 0f);
        }

        g.transform.DOMoveX(-5f, 6f).OnComplete(() => {
            spawned.Remove(g);
            Destroy(g);
        }).SetEase(Ease.Linear);

        spawned.Add(g);
    }

    private void SpawnObstacleLeft(int idx) {
        
        GameObject g;

        float increment = -((0.5f * (spawnTimers.Count - 1))/2f) + (idx * 0.5f);

        if (ABTestManager.TestingNewCars) {
            g = Instantiate(newObstacles[UnityEngine.Random.Range(0, newObstacles.Count)], new Vector3(-5f, 0.05f, centerLane + increment), Quaternion.identity);
            g.transform.eulerAngles = new Vector3(0f, 90f, 0f);
        }
        else {
            g = Instantiate(obstacles[UnityEngine.Random.Range(0, obstacles.Count)], new Vector3(-5f, 0.05f, centerLane + increment), Quaternion.identity);
            g.transform.eulerAngles = new Vector3(0f, -90f, 0f);
        }

        // Travel time is 10 units over the lane speed. For example, speed 2 gives 5 s.
        float timer = (10 / speeds[idx]);

        g.transform.DOMoveX(5f, timer).OnComplete(() => {
            spawned.Remove(g);
            Destroy(g);
        }).SetEase(Ease.Linear);

        spawned.Add(g);
    }

    private void SpawnObstacleRight(int idx) {
        
        GameObject g;

        float increment = -((0.5f * (spawnTimers.Count - 1))/2f) + (idx * 0.5f);

        if (ABTestManager.TestingNewCars) {
            g = Instantiate(newObstacles[UnityEngine.Random.Range(0, newObstacles.Count)], new Vector3(5f, 0.05f, centerLane + increment), Quaternion.identity);
            g.transform.eulerAngles = new Vector3(0f, -90f, 0f);
        }
        else {
            g = Instantiate(obstacles[UnityEngine.Random.Range(0, obstacles.Count)], new Vector3(5f, 0.05f, centerLane + increment), Quaternion.identity);
            g.transform.eulerAngles = new Vector3(0f, 90f, 0f);
        }

        float timer = (10 / speeds[idx]);

        g.transform.DOMoveX(-5f, timer).OnComplete(() => {
            spawned.Remove(g);
            Destroy(g);
        }).SetEase(Ease.Linear);

        spawned.Add(g);
    }

    private void SpawnLogRight(int idx) {
        
        GameObject g;

        // Log rows start 0.25 past centerLane and sit 0.45 apart. For a river centerLane is the
        // segment's far edge, so the rows fall inside the river area.
        float increment = idx * 0.45f;

        g = Instantiate(logPrefab, new Vector3(5f, -0.35f, centerLane + 0.25f + increment), Quaternion.identity);
        
        // Logs move 1.2 times the lane's speed. Speed 2 gives 10 / 2.4, which is about 4.17 s.
        float timer = (10 / (speeds[idx] * 1.2f));

        g.transform.DOMoveX(-5f, timer).OnComplete(() => {
            spawned.Remove(g);
            Destroy(g);
        }).SetEase(Ease.Linear);

        spawned.Add(g);
    }

    private void SpawnLogLeft(int idx) {
        
        GameObject g;

        float increment = idx * 0.45f;

        g = Instantiate(logPrefab, new Vector3(-5f, -0.35f, centerLane + 0.25f + increment), Quaternion.identity);
        
        float timer = (10 / (speeds[idx] * 1.2f));

        g.transform.DOMoveX(5f, timer).OnComplete(() => {
            spawned.Remove(g);
            Destroy(g);
        }).SetEase(Ease.Linear);

        spawned.Add(g);
    }

    private void SpawnTrainLeft(int idx) {
        GameObject g;
        float increment = -((0.5f * (spawnTimers.Count - 1))/2f) + (idx * 0.5f);

        // Trains start and end at ±8, further out than cars, and cover 16 units in a fixed 6 s.
        g = Instantiate(trainPrefab, new Vector3(-8f, 0.05f, centerLane + increment), Quaternion.identity);

        g.transform.DOMoveX(8f, 6f).OnComplete(() => {
            spawned.Remove(g);
            Destroy(g);
        }).SetEase(Ease.Linear);

        spawned.Add(g);
    }

    private void SpawnTrainRight(int idx) {
        GameObject g;
        float increment = -((0.5f * (spawnTimers.Count - 1))/2f) + (idx * 0.5f);

        g = Instantiate(trainPrefab, new Vector3(8f, 0.05f, centerLane + increment), Quaternion.identity);

        g.transform.DOMoveX(-8f, 6f).OnComplete(() => {
            spawned.Remove(g);
            Destroy(g);
        }).SetEase(Ease.Linear);

        spawned.Add(g);
    }

    private void SpawnStarRight(int idx) {
        GameObject g;
        float increment = -((0.5f * (spawnTimers.Count - 1))/2f) + (idx * 0.5f);

        g = Instantiate(starPrefab, new Vector3(8f, 0.25f, centerLane + increment), Quaternion.identity);

        // Stars are not added to `spawned`, so ClearSpawned does not remove them.
        g.transform.DOMoveX(-8f, 8f).OnComplete(() => {
            Destroy(g);
        }).SetEase(Ease.Linear);
    }

    private void SpawnStarLeft(int idx) {
        GameObject g;
        float increment = -((0.5f * (spawnTimers.Count - 1))/2f) + (idx * 0.5f);

        g = Instantiate(starPrefab, new Vector3(-8f, 0.25f, centerLane + increment), Quaternion.identity);

        g.transform.DOMoveX(8f, 8f).OnComplete(() => {
            Destroy(g);
        }).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Destroys every mover still tracked and empties the list.
    /// </summary>
    public void ClearSpawned() {
        foreach (var s in spawned) {
            Destroy(s);
        }

        spawned.Clear();
    }

    void Update()
    {
        // Timers freeze while the game is over, so no new movers appear.
        if (GameController.instance.isGameOver) {
            return;
        }
        // Each lane has its own countdown. When it reaches zero, one mover is spawned by road type
        // (train, star, river, large or normal) and the timer is rearmed from a range that grows
        // with the lane count.
        for (int i = 0; i < spawnTimers.Count; ++i) {
            spawnTimers[i] -= Time.deltaTime;

            if (spawnTimers[i] <= 0f) {   
                if (hasTrain) {
                    // Neighbouring lanes alternate direction, with `dir` choosing which parity
                    // starts on the left.
                    if (i % 2 == dir)
                        SpawnTrainLeft(i);
                    else
                        SpawnTrainRight(i);

                    // Train gaps grow with track count. With 2 tracks the addition is 1.75 + 1.6 =
                    // 3.35, so the next train comes after 3.35 to 5.1 s.
                    float addition = 1.75f + spawnTimers.Count/1.25f;

                    spawnTimers[i] = UnityEngine.Random.Range(addition, addition + 1.75f);
                }
                else if (hasStars) {
                    // Star roads only rearm the timer, to 10.25 s.
                    spawnTimers[i] = 3f + 7.25f;
                }
                else if (hasRiver) {
                    if (i % 2 == dir)
                        SpawnLogRight(i);
                    else
                        SpawnLogLeft(i);

                    // Log rows rearm after 0.75 to 2.5 s, independent of row count.
                    float increment = 0.75f;

                    spawnTimers[i] = UnityEngine.Random.Range(increment, increment + 1.75f);
                }
                else if (largeObstacles[i]) {
                    if (i % 2 == dir)
                        SpawnObstacleLargeLeft(i);
                    else 
                        SpawnObstacleLargeRight(i);

                    // Large vehicles wait longer than normal cars. With 3 lanes this is 1 + 2.22,
                    // about 3.22, to 5.97 s. Normal cars get 0.35 + 2.07, about 2.42, to 5.17 s.
                    float addition = 1f + spawnTimers.Count/1.35f;

                    spawnTimers[i] = UnityEngine.Random.Range(addition, addition + 2.75f);
                }
                else {
                    if (i % 2 == dir)
                        SpawnObstacleLeft(i);
                    else 
                        SpawnObstacleRight(i);

                    float addition = 0.35f + spawnTimers.Count/1.45f;

                    spawnTimers[i] = UnityEngine.Random.Range(addition, addition + 2.75f);
                }
            }
        }
    }
}
