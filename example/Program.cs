using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;

// Does the engine's host part: loads the menu, turns each typed command into input and frames, and
// prints one line of what the screen would show.
Engine.buildSettings = SceneBuilders.All;
SceneManager.LoadScene(0);
// LoadScene only marks the load as pending, so this first step builds the menu and runs its Start
// and one Update before the first status line.
Engine.Step(SceneBuilders.FrameTime);
Console.WriteLine(SceneBuilders.Status());
string line;
// Stops at the end of input or once Application.Quit has set hasQuit.
while (!Application.hasQuit && (line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Every accepted command advances at least one frame; only wait changes the count.
    int frames = 1;
    switch (words.FirstOrDefault())
    {
        case "play":
        case "exit":
            var menu = Object.FindObjectOfType<MainMenu>();
            // The menu is looked up among active objects, so in the game scene menu is null, the
            // null-conditional gives a null button, and the command is refused; a button hidden
            // with SetActive(false) is refused the same way.
            var button = menu?.transform.Find(words[0] == "play" ? "Play" : "Exit");
            if (button == null || !button.gameObject.activeSelf)
            {
                Console.WriteLine($"The {words[0]} button is not on screen.");
                // continue skips the frame step and the status line, so a refused command leaves
                // time unchanged.
                continue;
            }

            if (words[0] == "play")
            {
                menu.PlayGame();
            }
            else
            {
                menu.ExitGame();
            }

            break;
        // The camera stub maps screen (x, y) straight to ground (x, 0, y); the left button counts
        // as both pressed this frame and held.
        case "click" when words.Length == 3 && float.TryParse(words[1], out var x) && float.TryParse(words[2], out var y):
            Input.mousePosition = new Vector3(x, y, 0f);
            Input.buttonsDown.Add(0);
            Input.buttonsHeld.Add(0);
            break;
        // Holds the right button with a horizontal mouse move of dx for this one frame; what the
        // move does is left to CameraControler.
        case "drag" when words.Length == 2 && float.TryParse(words[1], out var dx):
            Input.buttonsHeld.Add(1);
            Input.axes["Mouse X"] = dx;
            break;
        // Only KeyCode names such as E, F or Escape parse; Enum.TryParse also accepts a number.
        case "key" when words.Length == 2 && Enum.TryParse(words[1], out KeyCode key):
            Input.keysDown.Add(key);
            break;
        case "wait" when words.Length == 2 && float.TryParse(words[1], out var seconds):
            // Rounds to whole 0.02 s frames: wait 1.5 gives 75 frames, and wait 0.005 rounds to 0
            // and is raised to 1.
            frames = Math.Max(1, (int)MathF.Round(seconds / SceneBuilders.FrameTime));
            break;
        // Also reached by a known command whose arguments fail its when guard, such as click with
        // one number.
        default:
            Console.WriteLine($"Unknown command: {line}");
            continue;
    }

    // A scene load asked for in the last frame is shown too.
    for (int i = 0; i < frames || Engine.sceneLoadPending; i++)
    {
        Engine.Step(SceneBuilders.FrameTime);
    }

    Console.WriteLine(SceneBuilders.Status());
}

/// <summary>
/// The build settings: the menu (0) and game (1) scenes made in code, with their serialized fields set
/// as the inspector would. Art is blank placeholders: named clips with no data.
/// </summary>
public static class SceneBuilders
{
    /// <summary>
    /// Each Step adds this to Time.time, so fifty frames make one second.
    /// </summary>
    public const float FrameTime = 0.02f;
    /// <summary>
    /// Citizen builds one object per segment of this path; the last one, Mask, is the object hidden
    /// on the prefab.
    /// </summary>
    public const string MaskPath = "metarig/Base/PelvisCont/Pelvis/Spine/Chest/Neck/Head/Mask";
    public static readonly Action[] All = { Menu, Game };

    public static void Menu()
    {
        var menu = new GameObject("Menu");
        var video = menu.AddComponent<VideoPlayer>();
        video.clip = new VideoClip { name = "MenuLoop", length = 8 };
        video.isLooping = true;
        video.Play();
        var music = menu.AddComponent<AudioSource>();
        music.clip = Clip("MenuMusic");
        music.Play();
        // Set returns the component, so the field assignments chain.
        menu.AddComponent<MainMenu>().Set("vid", video).Set("afterPlay", new VideoClip { name = "Intro", length = 5 }).Set("loopMusic", music);
        // The buttons are children of the menu object so that transform.Find in the host and the
        // foreach in Status reach them; each needs the CanvasGroup whose alpha Status prints.
        foreach (var name in new[] { "Play", "Exit" })
        {
            var button = new GameObject(name);
            button.transform.parent = menu.transform;
            button.AddComponent<CanvasGroup>();
        }
    }

    public static void Game()
    {
        // Four despawners 15 units out along the axes; the tests expect a hit citizen to head for
        // the nearest one.
        var despawners = new[] { At("Despawner", 15, 0), At("Despawner", -15, 0), At("Despawner", 0, 15), At("Despawner", 0, -15) };
        var controller = new GameObject("GameController").AddComponent<GameController>()
            .Set("smilesScoreText", new GameObject("Score").AddComponent<TextMeshProUGUI>())
            .Set("terrorScoreText", new GameObject("Terror").AddComponent<TextMeshProUGUI>())
            .Set("frenzyBar", new GameObject("Frenzy").AddComponent<Image>())
            .Set("citizenPrefab", new[] { Citizen("Male"), Citizen("Female") })
            .Set("despawners", despawners);
        var player = At("Player", 0, 0);
        var agent = player.AddComponent<NavMeshAgent>();
        player.AddComponent<Animator>();
        // Voice lines, the stab and the confetti sound all go through this one AudioSource, so
        // Status shows whichever clip was set last.
        player.AddComponent<PlayerControl>().Set("_agent", agent).Set("gamecontroller", controller).Set("randomSound", player.AddComponent<AudioSource>())
            .Set("voiceLines", new[] { Clip("VoiceLine1"), Clip("VoiceLine2") }).Set("afterKill", new[] { Clip("AfterKill") })
            .Set("knifeStab", Clip("KnifeStab")).Set("confettiSound", Clip("Confetti"));
        var camera = new GameObject("Main Camera");
        // Starts 10 up and 10 behind the player at the origin.
        camera.transform.position = new Vector3(0f, 10f, -10f);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraControler>().Set("player", player.transform);
    }

    /// <summary>An inactive citizen prefab with the bone path that MakeSmile looks for, its mask hidden.</summary>
    static CitizenControl Citizen(string name)
    {
        var prefab = new GameObject(name);
        // An inactive prefab is skipped by Engine.Step, so its components never run; Instantiate
        // activates each clone.
        prefab.SetActive(false);
        var agent = prefab.AddComponent<NavMeshAgent>();
        prefab.AddComponent<Animator>();
        var audio = prefab.AddComponent<AudioSource>();
        var bone = prefab.transform;
        // Each segment becomes a child of the previous one, so transform.Find(MaskPath) on a clone
        // walks down to the leaf.
        foreach (var part in MaskPath.Split('/'))
        {
            var child = new GameObject(part).transform;
            child.parent = bone;
            bone = child;
        }

        // bone is now the leaf Mask object, and only it is hidden.
        bone.gameObject.SetActive(false);
        return prefab.AddComponent<CitizenControl>().Set("navAgent", agent).Set("myAudioSrc", audio)
            .Set("screams", new[] { Clip(name + "Scream1"), Clip(name + "Scream2") }).Set("womanScream", Clip("WomanScream"));
    }

    static GameObject At(string name, float x, float z)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.position = new Vector3(x, 0f, z);
        return gameObject;
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };

    /// <summary>One line of what the screen shows in the loaded scene.</summary>
    public static string Status()
    {
        var menu = Object.FindObjectOfType<MainMenu>();
        // The menu object exists only in scene 0, so finding it picks the menu line; otherwise the
        // game scene is assumed and its objects must all be present.
        if (menu != null)
        {
            var buttons = new List<string>();
            foreach (Transform button in menu.transform)
            {
                buttons.Add($"{button.gameObject.name} alpha {button.GetComponent<CanvasGroup>().alpha:F2} {(button.gameObject.activeSelf ? "on" : "off")}");
            }

            return $"[menu] {string.Join(", ", buttons)} | music {menu.GetComponent<AudioSource>().volume:F2} | video {menu.GetComponent<VideoPlayer>().clip.name}";
        }

        var controller = Object.FindObjectOfType<GameController>();
        var player = Object.FindObjectOfType<PlayerControl>();
        // Each citizen shows its clone name, its position and whether it smiles.
        var citizens = controller.SpawnedCitizens.Select(c => $"{c.gameObject.name} {c.CitizenPosition}{(c.IsSmiling ? " smiling" : "")}");
        return $"[game] time {Time.time:F2} | score {Text("Score")} | {Text("Terror")} | frenzy {GameObject.Find("Frenzy").GetComponent<Image>().fillAmount:F3}"
            + $" | player {player.transform.position} speed {player.GetComponent<NavMeshAgent>().speed:F3} IsMoving {player.GetComponent<Animator>().GetBool("IsMoving")}"
            + $" sound {player.GetComponent<AudioSource>().clip?.name} | camera {Camera.main.transform.position} | citizens: {string.Join(", ", citizens)}";
    }

    static string Text(string name) => GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;
}
