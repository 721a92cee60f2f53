// Plays the Unity engine's part for Shooter01: builds in code what the scene and its prefabs would
// hold, then runs one frame per typed line (words are held keys, see README) and prints the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Com.PritaNix.Shooter01;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// Builds the scene once, then runs each line read from standard input and prints the state
    /// that follows; the loop ends when input ends and ReadLine gives null.
    /// </summary>
    public static void Main()
    {
        Build();
        string line;
        while ((line = Console.ReadLine()) != null)
            Console.WriteLine(Run(line));
    }

    /// <summary>
    /// The parent is set without keeping the world position, so x, y and z are offsets from the
    /// parent, or world coordinates when parent is null.
    /// </summary>
    static GameObject Make(string name, Transform parent, float x = 0, float y = 0, float z = 0)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent, false);
        g.transform.localPosition = new Vector3(x, y, z);
        return g;
    }

    /// <summary>
    /// The layer is what raycast and ground masks test. The box has the given full size and is
    /// centred on the object.
    /// </summary>
    static GameObject Box(GameObject g, int layer, float x, float y, float z)
    {
        g.layer = layer;
        g.AddComponent<BoxCollider>().size = new Vector3(x, y, z);
        return g;
    }

    // What the scene holds: layer 9 is the ground, 11 other players, 12 targets
    public static void Build()
    {
        // Clear resets the scene lists and time but not the static pause flag, so the flag is set
        // back here as well.
        Engine.Clear();
        Paused.pauseState = false;
        var main = Make("Main Camera", null, 0, 2, -5);
        main.tag = "MainCamera";
        main.AddComponent<Camera>();
        // The ground's centre is at y -0.5 and it is 1 high, so its top is at y 0. The target
        // spans x -1 to 1 and y 0 to 3 at z 20.
        Box(Make("Ground", null, 0, -0.5f, 0), 9, 100, 1, 100);
        Box(Make("Target", null, 0, 1.5f, 20), 12, 2, 3, 0.2f);

        //Prefabs are assets, not in the scene
        var prefabs = Make("Prefabs", null);
        // An inactive parent keeps the prefab's behaviours out of every frame, because the engine
        // runs only objects active in the hierarchy. Clones made without a parent come out active.
        prefabs.SetActive(false);
        GameObject player = PlayerPrefab(prefabs.transform);
        // Registered under its name because Manager.Spawn passes playerPrefab.name.
        PhotonNetwork.prefabs[player.name] = player;

        // Manager spawns the owned player in its Start on the first frame. With the spawn point at
        // y 1 and the standing box reaching 1 below the origin, the feet land on the ground top at
        // y 0.
        var manager = Make("Manager", null).AddComponent<Manager>();
        manager.playerPrefab = player;
        manager.spawnPoint = Make("SpawnPoint", null, 0, 1, 0).transform;
        var paused = Make("Paused", null).AddComponent<Paused>();
        paused.pauseMenu = Make("PauseMenu", paused.transform);
        paused.pauseMenu.SetActive(false);

        // Run reads these bars and texts by these exact paths.
        Transform hud = Make("HUD", null).transform;
        Make("Bar", Make("Health", hud).transform);
        Make("Bar", Make("Dodge", hud).transform);
        Transform ammo = Make("AmmoCounters", hud).transform;
        Make("AmmoCur", ammo).AddComponent<Text>();
        Make("AmmoClip", ammo).AddComponent<Text>();
        Make("Image", Make("Hitmarker", hud).transform).AddComponent<Image>();

        //Another client's player, beside the target
        Object.Instantiate(player, new Vector3(3, 1, 20), Quaternion.identity);
    }

    static GameObject PlayerPrefab(Transform prefabs)
    {
        GameObject p = Make("Player", prefabs);
        p.AddComponent<Rigidbody>();
        var view = p.AddComponent<PhotonView>();
        var pl = p.AddComponent<Player>();
        var w = p.AddComponent<Weapon>();
        // Instantiate remaps object arrays too, so each clone's view observes that clone's own
        // Player rather than the prefab's.
        view.ObservedComponents = new Component[] { pl };

        pl.camParent = Make("Cameras", p.transform, 0, 0.6f, 0);
        pl.normalCam = Make("NormalCamera", pl.camParent.transform).AddComponent<Camera>();
        pl.weaponCam = Make("WeaponCamera", pl.camParent.transform).AddComponent<Camera>();
        pl.weaponParent = Make("WeaponParent", p.transform, 0, 0.4f, 0).transform;
        pl.groundDetector = Make("GroundDetector", p.transform, 0, -0.95f, 0).transform;
        pl.ground = 1 << 9;
        // The standing box spans -1 to 1 about the origin and the crouching one spans -1 to 0, so
        // both share one bottom. Only the standing box is active at first.
        pl.standColl = Box(Make("StandCollider", p.transform), 0, 1, 2, 1);
        pl.crouchColl = Box(Make("CrouchCollider", p.transform, 0, -0.5f, 0), 0, 1, 1, 1);
        pl.crouchColl.SetActive(false);
        pl.playerMesh = Make("Mesh", p.transform);
        Make("Body", pl.playerMesh.transform);
        pl.speed = 250; pl.fov = 80; pl.fovMod = 1.25f; pl.jumpMod = 300;
        pl.sprintMod = 1.6f; pl.crouchMod = 0.5f; pl.maxHP = 100; pl.camChange = 0.4f;
        pl.slideTime = 0.8f; pl.slideMod = 1.8f; pl.slideCD = 1;
        pl.dodgeForce = 3; pl.dodgeCooldown = 0.5f; pl.dodgeCharges = 2; pl.dodgeRecovery = 0.2f; pl.dodgeTime = 0.2f;

        w.weaponParent = pl.weaponParent;
        // The arguments are bursts, pellets, rof, clip size and reserve, in that order. The
        // shotgun has 6 pellets, 6 rounds per clip and 24 in reserve.
        w.loadout = new[]
        {
            Gun(prefabs, "Shotgun", 0, 6, 90, 6, 24),
            Gun(prefabs, "Rifle", 1, 1, 600, 30, 90),
            Gun(prefabs, "BurstRifle", 3, 1, 600, 18, 54),
        };
        w.bulletHole = Make("BulletHole", prefabs);
        // Layers 9, 11 and 12 give the mask 512 + 2048 + 4096 = 6656.
        w.shootable = (1 << 9) | (1 << 11) | (1 << 12);
        w.sfx = p.AddComponent<AudioSource>();
        w.hitmarkerWait = 0.3f;
        w.hitmarkerSound = new AudioClip { name = "Hitmarker" };
        return p;
    }

    /// <summary>
    /// Builds the gun's model under the inactive prefab holder, with ADS, Hip and Sprint children
    /// at different offsets. It returns a Gun holding the settings, whose round counts stay zero
    /// until InitGun runs.
    /// </summary>
    static Gun Gun(Transform prefabs, string name, int bursts, int pellets, float rof, int clip, int ammo)
    {
        GameObject g = Make(name, prefabs);
        var sway = g.AddComponent<Sway>();
        sway.swayMod = 2;
        sway.swaySpeed = 5;
        g.AddComponent<Animator>();
        Make("Root", g.transform);
        Transform states = Make("States", g.transform).transform;
        Make("ADS", states, -0.2f, 0.1f, 0);
        Make("Hip", states);
        Make("Sprint", states, 0.1f, -0.2f, 0).transform.localRotation = Quaternion.Euler(0, -40, 0);
        return new Gun
        {
            name = name, prefab = g, bursts = bursts, pellets = pellets, damage = 20, rof = rof,
            bloom = 20, bloomMod = 1, recoil = 2, kickback = 0.05f, ADSRecoilMod = 0.5f,
            ads = 10, mainFov = 0.8f, ADSFov = 0.6f, ADSSway = 0.3f, ammo = ammo, clipSize = clip,
            reloadSpeed = 1, recoveryAnim = true, gunshotSound = new AudioClip { name = name + "Shot" },
            pitchRandomiser = 0.1f, shotVolume = 0.8f,
        };
    }

    // The local player: the one this client owns
    public static Player Local => Object.FindObjectsOfType<Player>().FirstOrDefault(p => p.photonView.IsMine);

    // One line: the keys held for one frame, or for N frames with *N
    public static string Run(string line)
    {
        var held = new List<KeyCode>();
        float mx = 0, my = 0;
        int frames = 1;
        foreach (string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            // A word that begins with a digit is refused before Enum.TryParse, which would
            // otherwise accept a number as a key. For example, "W LeftShift *10 mx=2" holds W and
            // shift with mouse x 2 for ten frames.
            if (word.StartsWith("mx=") && float.TryParse(word.Substring(3), out float x)) mx = x;
            else if (word.StartsWith("my=") && float.TryParse(word.Substring(3), out float y)) my = y;
            else if (word.StartsWith("*") && int.TryParse(word.Substring(1), out int n)) frames = n;
            else if (!char.IsDigit(word[0]) && Enum.TryParse(word, out KeyCode key)) held.Add(key);
            else Console.WriteLine("unknown input: " + word);
        }
        // The same keys are held every frame, so a key reads as newly pressed only on the first
        // frame, and not at all if the previous line held it too. A count of zero or less runs no
        // frame.
        for (int i = 0; i < frames; i++) Engine.Frame(held, mx, my);

        // Looked up after the frames, because the owned player exists only once Manager's Start
        // has run.
        Player p = Local;
        Transform hud = GameObject.Find("HUD").transform;
        string gun = p.weaponParent.childCount > 0 ? p.weaponParent.GetChild(0).gameObject.name : "none";
        return $"frame {Time.frameCount} pos {p.transform.position} hp {hud.Find("Health/Bar").localScale.x:F2} dodge {hud.Find("Dodge/Bar").localScale.x:F2}"
            + $" ammo [{hud.Find("AmmoCounters/AmmoClip").GetComponent<Text>().text}] [{hud.Find("AmmoCounters/AmmoCur").GetComponent<Text>().text}]"
            + $" gun {gun} fov {p.normalCam.fieldOfView:F1} hitmarker {hud.Find("Hitmarker/Image").GetComponent<Image>().color.a:F2} paused {Paused.pauseState}";
    }
}
