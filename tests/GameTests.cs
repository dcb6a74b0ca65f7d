using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Plays the game through the example's scene and host; one class, since the engine's scene is
/// shared by the whole process.
/// </summary>
public class GameTests
{
    private static Host Play(params (string field, object value)[] settings)
    {
        var host = new Host();
        foreach (var (field, value) in settings)
            Host.Set(host.Manager, field, value);

        host.Play();
        return host;
    }

    private static Vector3 PlayerPosition(Host host) => host.PlayerObject.transform.position;

    private static Dude[] Dudes() => Object.FindObjectsOfType<Dude>();

    private static Collider Finish() => Object.FindObjectsOfType<Collider>().Single(c => c.CompareTag("Finish"));

    [Fact]
    public void StartLaysTheLevelAlongADrawnFloorLength()
    {
        var host = Play();

        var floorLength = host.Floor.transform.localScale.z * 10f;
        Assert.InRange(floorLength, 150f, 500f);
        Assert.Equal(10f, Object.FindObjectsOfType<Gate>().Min(gate => gate.transform.position.z), 3);
        Assert.Equal(floorLength, Finish().transform.position.z, 3);
        Assert.Equal(PlayerPosition(host), Assert.Single(Dudes()).transform.position);
    }

    [Fact]
    public void SteeringMovesSidewaysWhileRunningAndStopsAtTheBoundary()
    {
        var host = Play();
        host.Command("right");
        var before = PlayerPosition(host);

        host.Command("wait 1");
        Assert.Equal(before.x + 3f, PlayerPosition(host).x, 3);
        Assert.Equal(before.z + 2f, PlayerPosition(host).z, 3);

        host.Command("wait 1");
        Assert.Equal(5f, PlayerPosition(host).x);
        host.Command("left");
        host.Command("wait 4");
        Assert.Equal(-5f, PlayerPosition(host).x);
    }

    [Fact]
    public void DudesKeepMovingTowardThePlayerAtOneAndAHalfTimesItsSpeed()
    {
        var host = Play();
        host.Command("right");
        host.Command("wait 1");
        var dude = Assert.Single(Dudes()).transform;
        var before = dude.position;

        host.Command("wait 0.02");
        var step = dude.position - before;
        var towardPlayer = PlayerPosition(host) - before;
        Assert.Equal(1.5f * 2f * Time.deltaTime, step.magnitude, 4);
        Assert.Equal(towardPlayer.x / towardPlayer.magnitude, step.x / step.magnitude, 3);
        Assert.Equal(towardPlayer.z / towardPlayer.magnitude, step.z / step.magnitude, 3);

        host.Command("straight");
        host.Command("wait 3");
        Assert.Equal(PlayerPosition(host), dude.position);
    }

    [Fact]
    public void PassingAGateAppliesItsFormulaOnceForTheRow()
    {
        var console = new StringWriter();
        Console.SetOut(console);
        var host = Play(("gateFormulas", new[] { "+2" }));
        Assert.Contains("gates: +2 | +2", host.Command("wait 4"));

        Assert.Contains("dudes=3", host.Command("wait 1"));
        Assert.Single(Regex.Matches(console.ToString(), @"Applying gate formula: \+2"));
        Assert.All(Dudes(), dude => Assert.Equal(PlayerPosition(host), dude.transform.position));
    }

    [Theory]
    [InlineData("+2*2", 10)]
    [InlineData("*+1", 4)]
    [InlineData("-5", 0)]
    public void GateFormulasReadLeftToRightSkipBareOperatorsAndEndTheGameBelowZero(string formula, int dudes)
    {
        var host = Play(("initialDudeCount", 3), ("gateFormulas", new[] { formula }));

        var report = host.Command("wait 5");
        Assert.Matches($@"dudes={dudes}\b", report);
        Assert.Equal(dudes == 0, report.Contains("\nGame Over!"));
    }

    [Fact]
    public void ObstaclesKillDudesAndLosingTheLastShowsGameOver()
    {
        var host = Play(("obstacleLeftRightPos", new Vector2(0f, 0f)), ("minMaxObstaclesPerGate", new Vector2(10f, 10f)),
            ("gateFormulas", new[] { "+1" }));
        Assert.Contains("dudes=2", host.Command("wait 5"));

        var report = host.Command("wait 7");
        Assert.Contains("dudes=0", report);
        Assert.Contains($"screen 1.00/1.00 background {Color.darkRed}\nGame Over!", report);
    }

    [Fact]
    public void ReachingTheFinishShowsTheWinScreenWithTheCrowdSize()
    {
        var host = Play(("minMaxFloorLength", new Vector2(30f, 30f)), ("gateFormulas", new[] { "+2" }));

        var report = host.Command("wait 16");
        Assert.Contains("dudes=3", report);
        Assert.Contains($"screen 1.00/1.00 background {Color.darkGreen}\nYou Win!\nFinal Dude Count: 3", report);
    }

    [Fact]
    public void CancelClearsTheLevelAndShowsGameOver()
    {
        var host = Play();
        host.Command("wait 2");

        var report = host.Command("cancel");
        Assert.Contains("dudes=0\n", report);
        Assert.Contains("\nGame Over!", report);
        Assert.Equal(host.PlayerObject, Assert.Single(Object.FindObjectsOfType<Collider>()).gameObject);
        Assert.Equal(2f * Time.deltaTime, PlayerPosition(host).z, 4);
    }

    [Fact]
    public void SettingsShowTheLiveConfigAndKeepOnlyValuesThatParse()
    {
        var host = Play();
        host.Command("cancel");
        Assert.Contains("\n1. Player Forward Speed: 2\n2. Player Side Speed: 3\n3. Initial Dude Count: 1\n", host.Command("wait 1.25"));

        host.Command("type 1 4");
        host.Command("type 2 abc");
        host.Command("type 3");
        host.Command("click restart");
        host.Command("cancel");
        Assert.Contains("\n1. Player Forward Speed: 4\n2. Player Side Speed: 3\n3. Initial Dude Count: 1\n", host.Command("wait 1.25"));
    }

    [Fact]
    public void RestartHidesTheScreensAndBuildsANewLevelWithTheEditedSettings()
    {
        var host = Play();
        host.Command("cancel");
        host.Command("wait 1.25");
        host.Command("type 3 4");
        host.Command("type 4 60");
        host.Command("type 5 60");

        var report = host.Command("click restart");
        Assert.DoesNotContain("screen", report);
        Assert.Contains("dudes=4 gates:", report);
        Assert.Equal(60f, Finish().transform.position.z, 3);
        Assert.Equal(6f, host.Floor.transform.localScale.z, 3);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        var output = new StringWriter();
        new Host().Run(new StringReader("cancel\nwait 1.25\nclick quit\nwait 1\n"), output);

        Assert.Equal(4, Regex.Matches(output.ToString(), "^t=", RegexOptions.Multiline).Count);
    }

    [Fact]
    public void EndScreensTakeInputOnlyOnceFadedIn()
    {
        var host = Play();
        host.Command("cancel");
        host.Command("type 3 5");
        Assert.Contains("dudes=0", host.Command("click restart"));

        host.Command("wait 1.25");
        Assert.Contains("dudes=1 gates:", host.Command("click restart"));
    }
}
