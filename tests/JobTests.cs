/*
 * Plays both scenes through Engine.Step and checks the game's behaviour from the outside. The
 * helpers turn waits, key presses and clicks into frames of 0.02 s, and each test reads its
 * results off the scene objects. Every test starts with Load, which rebuilds the chosen scene from
 * SceneBuilders. Hit and WalkToCitizen chase wandering citizens by clicking them frame after
 * frame.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using Object = UnityEngine.Object;

// The engine's time, scene and input are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test a job of JOBS.md, then the rules they rest on; each loads the example's scenes and plays them.</summary>
public class JobTests
{
    /// <summary>
    /// Looked up again on each use, since every Load builds fresh objects.
    /// </summary>
    static GameController Controller => Object.FindObjectOfType<GameController>();
    static PlayerControl Player => Object.FindObjectOfType<PlayerControl>();
    static float Frenzy => GameObject.Find("Frenzy").GetComponent<Image>().fillAmount;
    static string Text(string name) => GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;

    static void Load(int buildIndex)
    {
        Engine.buildSettings = SceneBuilders.All;
        SceneManager.LoadScene(buildIndex);
        // One frame carries out the pending load and runs Start and one Update.
        Wait(0f);
    }

    static void Wait(float seconds)
    {
        // Rounds to whole 0.02 s frames with a floor of one: Wait(0) and Wait(0.01) step once, and
        // Wait(1.2) steps 60 times.
        for (int frame = 0; frame < Math.Max(1, MathF.Round(seconds / SceneBuilders.FrameTime)); frame++)
        {
            Engine.Step(SceneBuilders.FrameTime);
        }
    }

    static void Press(KeyCode key)
    {
        // The key counts only for the frame Wait steps, since Engine.Step clears input at its end.
        Input.keysDown.Add(key);
        Wait(0f);
    }

    static void Click(float x, float z)
    {
        // The camera stub turns screen point (x, z) into ground point (x, 0, z); unlike the host's
        // click, the button is pressed but not held.
        Input.mousePosition = new Vector3(x, z, 0f);
        Input.buttonsDown.Add(0);
        Wait(0f);
    }

    static void WalkToCitizen()
    {
        // Clicks the nearest calm citizen afresh each frame because citizens keep wandering; 5000
        // frames are 100 seconds of game time.
        for (int frame = 0; frame < 5000; frame++)
        {
            var position = Player.transform.position;
            var target = Controller.SpawnedCitizens.Where(c => !c.IsSmiling).OrderBy(c => Vector3.Distance(c.CitizenPosition, position)).First();
            // Stops within 1.5 units, close enough for the tests to expect the E that follows to
            // hit.
            if (Vector3.Distance(target.CitizenPosition, position) < 1.5f)
            {
                return;
            }

            Click(target.CitizenPosition.x, target.CitizenPosition.z);
        }

        Assert.Fail("No citizen reached.");
    }

    static CitizenControl Hit()
    {
        WalkToCitizen();
        // Taken before E so the one citizen who turns smiling can be told apart; Single fails if
        // none or more than one did.
        var calm = Controller.SpawnedCitizens.Where(c => !c.IsSmiling).ToList();
        Press(KeyCode.E);
        Wait(0f);
        return calm.Single(c => c.IsSmiling);
    }

    static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 0.001f, $"{actual} is not {expected}");
    }

    /// <summary>
    /// Checks come 0.6, 2.0, 4.7, 8.2 and 12.9 seconds after PlayGame; the scene is still 0 at 12.9
    /// s and 1 by 13.1 s.
    /// </summary>
    [Fact]
    public void PlayFadesTheMenuPlaysTheIntroThenLoadsTheGame()
    {
        Load(0);
        var menu = Object.FindObjectOfType<MainMenu>();
        var music = menu.GetComponent<AudioSource>();
        var play = menu.transform.Find("Play").gameObject;
        menu.PlayGame();
        Wait(0.6f);
        Assert.False(play.activeSelf);
        Assert.Equal(0f, play.GetComponent<CanvasGroup>().alpha);
        Wait(1.4f);
        Assert.InRange(music.volume, 0.45f, 0.55f);
        Wait(2.7f);
        Assert.Equal(0f, music.volume);
        Assert.Equal("MenuLoop", menu.GetComponent<VideoPlayer>().clip.name);
        Wait(3.5f);
        Assert.Equal("Intro", menu.GetComponent<VideoPlayer>().clip.name);
        Wait(4.7f);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Wait(0.2f);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void ExitQuits()
    {
        Load(0);
        Object.FindObjectOfType<MainMenu>().ExitGame();
        Assert.True(Application.hasQuit);
    }

    [Fact]
    public void RoundStartsWithAFullBarSixCitizensAndAVoiceLine()
    {
        Load(1);
        Assert.Equal("0", Text("Score"));
        Assert.Equal("Terror: 0", Text("Terror"));
        Assert.True(Frenzy > 0.999f);
        Assert.Equal(6, Controller.SpawnedCitizens.Count);
        // Spawned citizens are clones of the prefabs, within 4 units of the origin on x and z.
        Assert.All(Controller.SpawnedCitizens, c => Assert.True(MathF.Abs(c.CitizenPosition.x) <= 4f && MathF.Abs(c.CitizenPosition.z) <= 4f && c.gameObject.name.EndsWith("(Clone)")));
        var voice = Player.GetComponent<AudioSource>();
        Assert.StartsWith("VoiceLine", voice.clip.name);
        // One play: the round's opening voice line.
        Assert.Equal(1, voice.playCount);
    }

    [Fact]
    public void FrenzyDrainsThenReturnsToTheMenuAndEscapeReturnsAtOnce()
    {
        Load(1);
        float start = Frenzy;
        Wait(1f);
        // The range brackets 1/120 ≈ 0.00833 of the bar a second, so a full bar lasts about 120
        // seconds, which the next wait uses up.
        Assert.InRange(start - Frenzy, 0.0083f, 0.0084f);
        Wait(120f);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Load(1);
        Press(KeyCode.Escape);
        Wait(0f);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void CitizensWander()
    {
        Load(1);
        Wait(0.1f);
        var start = Controller.SpawnedCitizens.Select(c => c.CitizenPosition).ToList();
        Wait(0.5f);
        // start[i] is paired with the citizen at the same index, so the list order must hold over
        // the half second.
        Assert.All(Controller.SpawnedCitizens, (c, i) => Assert.True(c.GetComponent<Animator>().GetBool("IsMoving") && Vector3.Distance(start[i], c.CitizenPosition) > 0.01f));
    }

    [Fact]
    public void ClickWalksThePlayerToTheGroundPoint()
    {
        Load(1);
        var animator = Player.GetComponent<Animator>();
        Click(3f, 4f);
        Assert.True(animator.GetBool("IsMoving"));
        Wait(1.2f);
        // 60 frames bring the player the 5 units from the origin to the clicked point, where
        // IsMoving is cleared.
        AssertNear(new Vector3(3f, 0f, 4f), Player.transform.position);
        Assert.False(animator.GetBool("IsMoving"));
    }

    [Fact]
    public void EHitsACitizenInReach()
    {
        Load(1);
        var citizen = Hit();
        Assert.Contains("Cut", Player.GetComponent<Animator>().triggers);
        Assert.Equal("KnifeStab", Player.GetComponent<AudioSource>().clip.name);
        Assert.Contains("Hurt", citizen.GetComponent<Animator>().triggers);
        var scream = citizen.GetComponent<AudioSource>().clip.name;
        // Female clones scream WomanScream; male clones play one of their two screams.
        Assert.Matches(citizen.gameObject.name == "Female(Clone)" ? "^WomanScream$" : "^MaleScream[12]$", scream);
        Assert.True(citizen.transform.Find(SceneBuilders.MaskPath).gameObject.activeSelf);
        var nearest = Controller.despawners.OrderBy(d => Vector3.Distance(d.transform.position, citizen.CitizenPosition)).First();
        AssertNear(nearest.transform.position, citizen.GetComponent<NavMeshAgent>().destination);
        Assert.Equal("1", Text("Score"));
        Assert.Equal("Terror: 0.005", Text("Terror"));
    }

    [Fact]
    public void ENeedsACitizenInReach()
    {
        Load(1);
        // The point (40, 0, 40) is about 56.6 units out, and 12 s of walking takes the player well
        // away from the citizens near the origin.
        Click(40f, 40f);
        Wait(12f);
        Press(KeyCode.E);
        Wait(0f);
        Assert.Equal("0", Text("Score"));
        Assert.DoesNotContain("Cut", Player.GetComponent<Animator>().triggers);
    }

    [Fact]
    public void ASmilingCitizenAtItsDespawnerIsReplaced()
    {
        Load(1);
        var citizen = Hit();
        Wait(10f);
        Assert.False(citizen.gameObject.activeInHierarchy);
        Assert.DoesNotContain(citizen, Controller.SpawnedCitizens);
        Assert.Equal(6, Controller.SpawnedCitizens.Count);
    }

    [Fact]
    public void EveryFifthSmileRefillsSixtyCappedAt120()
    {
        Load(1);
        for (int i = 0; i < 5; i++)
        {
            Hit();
        }

        // Five smiles refill the bar, but it stays capped at full.
        Assert.InRange(Frenzy, 0.999f, 1f);
        // 70 s drain more than half the bar, so the tenth smile's refill of 60 s, half of a 120 s
        // bar, is not cut off by the cap.
        Wait(70f);
        for (int i = 0; i < 4; i++)
        {
            Hit();
        }

        WalkToCitizen();
        float before = Frenzy;
        Press(KeyCode.E);
        Wait(0f);
        Assert.Equal("10", Text("Score"));
        Assert.InRange(Frenzy - before, 0.49f, 0.5f);
    }

    [Fact]
    public void TerrorSpeedsThePlayerAndTheDrain()
    {
        Load(1);
        Hit();
        // The speed grows by 0.005 a hit, to 5.005 after one and 5.01 after two, and the drain
        // speeds up with it.
        Assert.Equal(5.005f, Player.GetComponent<NavMeshAgent>().speed, 4);
        float start = Frenzy;
        Wait(1f);
        Assert.InRange(start - Frenzy, 0.0085f, 0.0086f);
        Hit();
        Assert.Equal(5.01f, Player.GetComponent<NavMeshAgent>().speed, 4);
    }

    [Fact]
    public void ConfettiPlaysThenRecharges()
    {
        Load(1);
        var sound = Player.GetComponent<AudioSource>();
        Press(KeyCode.F);
        Assert.Equal("Confetti", sound.clip.name);
        // Two plays: the round's voice line and then the confetti.
        Assert.Equal(2, sound.playCount);
        Wait(1f);
        Press(KeyCode.F);
        // Still recharging 1 s later, so nothing plays.
        Assert.Equal(2, sound.playCount);
        Wait(9.5f);
        Press(KeyCode.F);
        // 10.5 s after the first press, the confetti plays again.
        Assert.Equal(3, sound.playCount);
    }

    [Fact]
    public void DragOrbitsTheCameraThatTrailsThePlayer()
    {
        Load(1);
        Input.buttonsHeld.Add(1);
        Input.axes["Mouse X"] = 18f;
        Wait(0f);
        // One frame of dragging turns the start offset (0, 10, -10) by 90 degrees about up, to
        // (-10, 10, 0).
        AssertNear(new Vector3(-10f, 10f, 0f), Camera.main.transform.position);
        Click(3f, 4f);
        Wait(1.2f);
        // The camera keeps that turned offset from the player, now at (3, 0, 4).
        AssertNear(new Vector3(-7f, 10f, 4f), Camera.main.transform.position);
    }
}
