/*
 * Checks the rules the jobs rest on: how the level and the cohort set the numbers of animals and
 * roads, how deep each road is and where the next one starts, and that a dead animal scores no
 * near miss.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Harness;

/// <summary>The rules the jobs rest on: difficulty, the course's geometry, death.</summary>
public class RuleTests
{
    /// <summary>
    /// Each row is level, cohort, free animals, roads. GameplaySpeedAndDifficultyIncrease adds
    /// animals faster, e.g. level 5 gives 7, and in these rows there are never more than 6 roads.
    /// </summary>
    [Theory]
    [InlineData(1, null, 5, 4)]
    [InlineData(10, null, 8, 6)]
    [InlineData(40, null, 15, 6)]
    [InlineData(5, "GameplaySpeedAndDifficultyIncrease", 7, 5)]
    [InlineData(80, "GameplaySpeedAndDifficultyIncrease", 25, 6)]
    [InlineData(7, "TinyLoops", 5, 5)]
    [InlineData(1, "Stages", 5, 4)]
    public void Difficulty_AnimalsAndRoadsFollowTheLevelAndTheTest(int level, string ab, int animals, int roads)
    {
        Boot(Level(level), Args(ab));
        Assert.Equal($"Rescue {animals} animals", Game.pregameDescText.text);
        // Each caged animal is also a Ball, so one per caged road is subtracted.
        Assert.Equal(animals, Balls().Length - Game.roads.Count(r => r.cage != null));
        Assert.Equal(roads, Game.roads.Count);
        Assert.Equal(roads, Spawner.targetNumSegs);
    }

    /// <summary>
    /// Over 20 seeds: a road is 0.5 deep plus 0.5 per lane unless it is a river, plus 0.4 per
    /// animal so far. E.g. 3 lanes and 6 animals give 0.5 + 1.5 + 2.4 = 4.4.
    /// </summary>
    [Fact]
    public void Roads_DepthCountsLanesAndTheCagesSoFar_TheFirstHasNoCage()
    {
        for (int seed = 1; seed <= 20; seed++) {
            Boot(Args(null, seed));
            var roads = Game.roads;
            Assert.Null(roads[0].cage);
            int animals = 5;
            for (int i = 0; i < roads.Count; i++) {
                var t = roads[i].transform;
                float depth = t.localScale.z * 10f, start = t.position.z - depth / 2f;
                // The last road is measured against a point 10.4 before lastSeg.
                float next = i + 1 < roads.Count ? roads[i + 1].transform.position.z - roads[i + 1].transform.localScale.z * 5f : Game.lastSeg.position.z - 10.4f;
                // A road is taken as a river when the gap to the next start exceeds its depth by
                // more than 1, and that gap must then be exactly 2.
                bool river = next - start > depth + 1f;
                if (roads[i].cage != null) animals++;
                Assert.Equal(0.5f + (river ? 0f : roads[i].numLanes * 0.5f) + animals * 0.4f, depth, 3);
                Assert.Equal(depth + (river ? 2f : 0f), next - start, 3);
            }
            Assert.Equal(animals, Road.numBalls);
        }
    }

    [Fact]
    public void DeadAnimal_LeavingANearMissGivesNothing()
    {
        Boot("--seed", "2");
        Do("call GameController.PlayGame");
        Cross();
        Crash();
        var dead = Balls().Single(b => b.GetComponent<Animator>().lastTrigger == "Hit").transform;
        // On seed 2 the dead animal lies beside a near-miss effect, so moving it back 2 units and
        // stepping a frame must still log no near miss.
        Assert.Contains(Find("NearMissEffect(Clone)"), e => Math.Abs(e.position.x - dead.position.x) < 1f && Math.Abs(e.position.z - dead.position.z) < 0.45f);
        string log = Log(() => {
            dead.position -= Vector3.forward * 2f;
            Engine.Step();
        });
        Assert.DoesNotContain("near miss!", log);
        Do("wait 1", "call GameController.Retry");
        Assert.Equal("0", Game.scoreText.text);
    }
}
