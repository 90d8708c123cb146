using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
public class Scratch
{
    readonly ITestOutputHelper o;
    public Scratch(ITestOutputHelper o) { this.o = o; }
    [Fact]
    public void Explore()
    {
        for (int seed = 1; seed <= 6; seed++) {
            Harness.Boot("--seed", seed.ToString());
            Harness.Do("call GameController.PlayGame");
            Harness.Cross();
            string s1 = Harness.Game.scoreText.text;
            string log = Harness.Log(() => Harness.Crash());
            o.WriteLine($"seed {seed} s1 {s1} over {Harness.Game.isGameOver} roads {Harness.Game.roads.Count} goscore {Harness.Game.gameOverScore.text} best {PlayerPrefs.GetInt("best")} popup {Harness.Game.gameOverPopup.activeSelf} revive {Harness.Game.reviveButton.activeSelf} timer {Harness.Game.reviveTimerText.text}");
            o.WriteLine(log.Replace("\n", " | "));
            log = Harness.Log(() => Harness.Do("wait 0.6", "call GameController.Revive", "wait 0.1"));
            o.WriteLine($"  after revive score {Harness.Game.scoreText.text} over {Harness.Game.isGameOver} popup {Harness.Game.gameOverPopup.activeSelf}: " + log.Replace("\n", " | "));
            log = Harness.Log(() => Harness.Crash());
            o.WriteLine($"  2nd over {Harness.Game.isGameOver} goscore {Harness.Game.gameOverScore.text} revive {Harness.Game.reviveButton.activeSelf}: " + log.Replace("\n", " | "));
        }
    }
}
