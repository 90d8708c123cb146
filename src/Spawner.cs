using UnityEngine;

/// <summary>
/// Builds the level's course in Start, before GameController.Start reads its targets: the roads one
/// after another along z, then the farm's target and the farm itself.
/// </summary>
public class Spawner : MonoBehaviour
{
    public static int targetNumSegs;

    public GameObject roadPrefab;

    void Start() {
        GameController gc = GameController.instance;

        targetNumSegs = GameController.GetNumSegs(gc.levelNumber);

        // Under the star-lane test one segment after the first is the star lane.
        int starSeg = ABTestManager.TestingStarLane ? Random.Range(1, targetNumSegs) : -1;

        float z = 0f;

        for (int i = 0; i < targetNumSegs; i++) {
            // Lanes grow with the level: 1 or 2 at level 1, 4 or 5 from level 9.
            int lanes = Mathf.Clamp(1 + gc.levelNumber / 3, 1, 4) + Random.Range(0, 2);

            // After the first road, about one segment in six is a train crossing and one in six a
            // river.
            float kind = Random.value;
            bool train = i > 0 && i != starSeg && kind < 0.15f;
            bool river = i > 0 && i != starSeg && kind > 0.85f;

            Road road = Instantiate(roadPrefab).GetComponent<Road>();
            z += road.SetNumLanes(lanes, z, train, i == starSeg, river);
        }

        // The whole line, cage animals included, gathers 1.9 past the last road, since Shoot sends
        // it to target - (animals - 1) * gap + 0.5.
        float gatherZ = z + 1.9f;
        gc.targets.Add(gatherZ + (Road.numBalls - 1) * gc.GetAnimalGap() - 0.5f);

        // The farm lies so that lastSeg.z - 8.5 is where the line gathers.
        gc.lastSeg.position = new Vector3(0f, 0f, gatherZ + 8.5f);
    }
}
