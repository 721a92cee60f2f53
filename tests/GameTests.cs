// One test a feature of the game, then the rules the features rest on; each runs the example's scene
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Com.PritaNix.Shooter01;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// Collects everything written to the console, so tests can search it for RPC lines, as at 138
    /// and 266, or clear it before a check, as at 264.
    /// </summary>
    readonly StringWriter log = new StringWriter();

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with a fresh build and one
    /// empty run; redirecting the process-wide console only works because parallel runs are turned
    /// off for the assembly.
    /// </summary>
    public GameTests()
    {
        Console.SetOut(log);
        Program.Build();
        Program.Run("");
    }

    static Player P => Program.Local;
    /// <summary>
    /// First throws if no player's view belongs to another client.
    /// </summary>
    static Player Other => Object.FindObjectsOfType<Player>().First(p => !p.photonView.IsMine);
    static Weapon W => P.GetComponent<Weapon>();
    /// <summary>
    /// Child 0 of the weapon parent; this throws when nothing is held, so holstered checks use
    /// childCount instead.
    /// </summary>
    static Transform Held => P.weaponParent.GetChild(0);
    static float Z => P.transform.position.z;
    static string Text(string name) => GameObject.Find("HUD/AmmoCounters/" + name).GetComponent<Text>().text;
    static float Bar(string name) => GameObject.Find("HUD/" + name + "/Bar").transform.localScale.x;
    static float Hitmarker => GameObject.Find("HUD/Hitmarker/Image").GetComponent<Image>().color.a;
    /// <summary>
    /// Counts decals by their instantiated clone name.
    /// </summary>
    static int Holes => Object.FindObjectsOfType<Transform>().Count(t => t.gameObject.name == "BulletHole(Clone)");
    static float Distance(Transform a, Transform b) => (a.position - b.position).magnitude;

    [Fact]
    public void SpawnBindsHudCamerasAndLayers()
    {
        Assert.Equal("(0.00, 1.00, 0.00)", P.transform.position.ToString());
        Assert.True(Camera.main == null);
        Assert.True(P.camParent.activeSelf);
        Assert.False(Other.camParent.activeSelf);
        // The other client's colliders and mesh sit on layer 11, and the held gun's ADS state sits
        // on layer 10, as the next asserts check.
        Assert.Equal(11, Other.standColl.layer);
        Assert.Equal(11, Other.playerMesh.transform.GetChild(0).gameObject.layer);
        Assert.Equal("Shotgun(Clone)", Held.gameObject.name);
        Assert.Equal(10, Held.Find("States/ADS").gameObject.layer);
        Assert.Equal("06 / 06", Text("AmmoClip"));
    }

    [Fact]
    public void WalkSprintJumpCrouch()
    {
        Program.Run("W *10");
        // Ten walking frames cover one unit from the spawn at z 0.
        Assert.Equal(1f, Z, 2);
        Program.Run("W LeftShift *40");
        // Sprinting 40 frames adds 6.4, from z 1 to 7.4, and widens the camera to about 100.
        Assert.Equal(7.4f, Z, 1);
        Assert.InRange(P.normalCam.fieldOfView, 99.5f, 100);
        Program.Run("Space");
        Program.Run("*5");
        Assert.True(P.transform.position.y > 1.4f);
        // Waits for the jump to end before crouching.
        Program.Run("*60");
        Program.Run("C");
        Assert.True(P.crouchColl.activeSelf && !P.standColl.activeSelf);
        Program.Run("W C *10");
        Assert.Equal(7.9f, Z, 2);
    }

    [Fact]
    public void DodgeWhenChargedAndMoving()
    {
        Program.Run("*60");
        Assert.Equal(1f, Bar("Dodge"), 2);
        Program.Run("X");
        Program.Run("W *10");
        Assert.Equal(3f, Z, 1);
        Assert.Equal(0.5f, Bar("Dodge"), 2);
    }

    [Fact]
    public void AimAndSprintPositions()
    {
        Program.Run("W Mouse1 *40");
        Assert.Equal(3f, Z, 1);
        Assert.InRange(P.normalCam.fieldOfView, 63.5f, 64);
        Assert.InRange(P.weaponCam.fieldOfView, 48, 48.5f);
        Assert.True(Distance(Held.Find("Root"), Held.Find("States/ADS")) < 0.01f);
        Program.Run("W LeftShift Mouse1 *40");
        // Sprint overrides aim for the gun's pose.
        Assert.True(Distance(Held.Find("Root"), Held.Find("States/Sprint")) < 0.01f);
    }

    [Fact]
    public void MouseSwaysTheGun()
    {
        Program.Run("mx=5 *20");
        // Euler yaw wraps past 360, so 350–352 is a turn of 8 to 10 degrees to the negative side.
        Assert.InRange(Held.localEulerAngles.y, 350, 352);
    }

    [Fact]
    public void EquipAndHolster()
    {
        Program.Run("Alpha2");
        // The empty run lets Unity's deferred Destroy remove the old weapon, so only one child
        // remains.
        Program.Run("");
        Assert.Equal("Rifle(Clone)", Held.gameObject.name);
        Assert.Equal(1, P.weaponParent.childCount);
        Assert.Equal("Equip", Held.GetComponent<Animator>().state);
        Assert.Equal("30 / 30", Text("AmmoClip"));
        Assert.Equal("Total: 090", Text("AmmoCur"));
        Program.Run("Z");
        Program.Run("");
        Assert.Equal(0, P.weaponParent.childCount);
        // Holstered, the HUD shows dashes in place of counts.
        Assert.Equal(" -- / --", Text("AmmoClip"));
        Assert.Equal("Total: ---", Text("AmmoCur"));
    }

    [Fact]
    public void ShootPelletsHolesAndSound()
    {
        Program.Run("Mouse0");
        Assert.Equal(5, W.loadout[0].GetCurClip());
        // One shell costs one round but leaves six holes, one per pellet; after 500 frames all of
        // them are gone.
        Assert.Equal(6, Holes);
        Assert.Equal(W.loadout[0].gunshotSound, W.sfx.played.Last());
        Assert.Equal("Recovery", Held.GetComponent<Animator>().state);
        Program.Run("*500");
        Assert.Equal(0, Holes);
    }

    [Fact]
    public void HitTargetAndPlayer()
    {
        Program.Run("Mouse0");
        Assert.Equal(1f, Hitmarker);
        Assert.Contains(W.hitmarkerSound, W.sfx.played);
        Program.Run("*40");
        Assert.True(Hitmarker < 0.1f);
        // After moving right, the next shot reaches the other player's copy, which logs the damage
        // RPC.
        Program.Run("D *30");
        Program.Run("Mouse0");
        Assert.Contains("RPC TakeDamage(20) to All on another client's", log.ToString());
        Assert.Equal(1f, Hitmarker);
    }

    [Fact]
    public void ReloadAfterReloadSpeed()
    {
        Program.Run("Mouse0");
        Program.Run("R");
        Assert.Equal("Reload", Held.GetComponent<Animator>().state);
        Program.Run("*48");
        // Forty-eight frames are not enough for the reload; three more finish it, moving one round
        // from reserve and leaving 023.
        Assert.Equal("05 / 06", Text("AmmoClip"));
        Program.Run("*3");
        Assert.Equal("06 / 06", Text("AmmoClip"));
        Assert.Equal("Total: 023", Text("AmmoCur"));
    }

    [Fact]
    public void DamageAndRespawn()
    {
        Player first = P;
        Program.Run("K");
        Program.Run("*60");
        // One K takes a quarter of the health bar, so four K presses destroy the player, and a new
        // one spawns at the origin.
        Assert.Equal(0.75f, Bar("Health"), 2);
        for (int i = 0; i < 3; i++)
        {
            Program.Run("K");
            Program.Run("");
        }
        // Unity's overloaded == makes a destroyed player compare equal to null.
        Assert.True(first == null);
        Assert.Equal("(0.00, 1.00, 0.00)", P.transform.position.ToString());
    }

    [Fact]
    public void PauseBlocksMovingFiringSwitchingAndSway()
    {
        Program.Run("Escape");
        Assert.True(Paused.pauseState);
        Assert.NotNull(GameObject.Find("Paused/PauseMenu"));
        Program.Run("W Space C Mouse1 Mouse0 Alpha2 mx=5 *10");
        Program.Run("R *60");
        // While paused, no input moves, crouches, fires, reloads, switches or sways the gun.
        Assert.Equal("(0.00, 1.00, 0.00)", P.transform.position.ToString());
        Assert.True(P.standColl.activeSelf);
        Assert.Equal("Shotgun(Clone)", Held.gameObject.name);
        Assert.Equal(6, W.loadout[0].GetCurClip());
        Assert.True(Distance(Held.Find("Root"), Held.Find("States/Hip")) < 0.01f);
        Assert.Equal(0f, Held.localEulerAngles.y, 2);
        Program.Run("Escape");
        Program.Run("W");
        Assert.False(Paused.pauseState);
        Assert.Equal(0.1f, Z, 2);
    }

    [Fact]
    public void OwnerWritesPitchAndOtherCopyFollows()
    {
        P.weaponParent.localEulerAngles = new Vector3(10, 0, 0);
        Program.Run("");
        // A 10-degree pitch is sent as an int of about 1000, the angle in hundredths.
        int pitch = (int)P.photonView.sent.Single();
        Assert.InRange(pitch, 999, 1000);
        // Feeds the owner's stream to the other copy, which decodes 1000 / 100 = 10 and eases its
        // weapon pitch toward 10 over 30 frames.
        Other.photonView.received = P.photonView.sent;
        Program.Run("*30");
        Assert.Equal(pitch / 100f, Other.aimAngle);
        Assert.InRange(Other.weaponParent.localEulerAngles.x, 9.9f, 10.1f);
    }

    [Fact]
    public void GunAmmoRules()
    {
        var gun = new Gun { clipSize = 3, ammo = 2 };
        gun.InitGun();
        Assert.True(gun.FireBullet() && gun.FireBullet() && gun.FireBullet());
        Assert.False(gun.FireBullet());
        // Reload is limited by reserve: the empty clip of 3 takes both reserve rounds, leaving 2
        // and 0.
        gun.ReloadGun();
        Assert.Equal(2, gun.GetCurClip());
        Assert.Equal(0, gun.GetCurAmmo());
    }

    [Fact]
    public void ReloadNeedsRoomAndReserveAndDropsOnSwitch()
    {
        Gun shotgun = W.loadout[0], rifle = W.loadout[1];
        Program.Run("R");
        // A full clip cannot start a reload.
        Assert.False(W.getReloadState());
        while (shotgun.FireBullet()) { }
        rifle.FireBullet();
        Program.Run("Mouse0");
        // Firing with an empty clip starts a reload by itself.
        Assert.True(W.getReloadState());
        Program.Run("Alpha2");
        Program.Run("Alpha1");
        Program.Run("*60");
        // Switching away drops that reload, so the shotgun stays empty; the rifle still shows 29
        // after its one shot.
        Assert.Equal(0, shotgun.GetCurClip());
        Assert.Equal(29, rifle.GetCurClip());
        Program.Run("Z");
        Program.Run("R *60");
        // With no weapon held, R reloads nothing.
        Assert.Equal(0, shotgun.GetCurClip());
        Program.Run("Alpha1");
        shotgun.ammo = 0;
        shotgun.InitGun();
        shotgun.FireBullet();
        Program.Run("R *60");
        // With no reserve, reload leaves the clip at 5 after one shot.
        Assert.Equal(5, shotgun.GetCurClip());
    }

    [Fact]
    public void FireModesAndCooldowns()
    {
        Program.Run("Mouse0 *30");
        Program.Run("Mouse0");
        // Holding fire and pressing again still costs the shotgun only one shell.
        Assert.Equal(5, W.loadout[0].GetCurClip());
        Program.Run("Alpha2");
        Program.Run("Mouse0 *30");
        // The rifle fires while held, spending 5 or 6 rounds over 30 frames.
        Assert.InRange(W.loadout[1].GetCurClip(), 24, 25);
        Program.Run("Alpha3");
        Program.Run("");
        Program.Run("Mouse0");
        Program.Run("*40");
        Assert.Equal(15, W.loadout[2].GetCurClip());
        Program.Run("R");
        Program.Run("Mouse0 *10");
        // Fire pressed during the reload spends nothing.
        Assert.Equal(15, W.loadout[2].GetCurClip());
        Program.Run("*60");
        Gun burst = W.loadout[2];
        burst.ammo = 0;
        burst.InitGun();
        while (burst.FireBullet()) { }
        log.GetStringBuilder().Clear();
        Program.Run("Mouse0 *10");
        // Holding fire on an empty burst gun with no reserve sends exactly one reload RPC.
        Assert.Single(log.ToString().Split('\n'), line => line.Contains("RPC ReloadRPC"));
    }

    [Fact]
    public void BloomGrowsWithSpeedLessCrouched()
    {
        // Bloom is 0.4 at rest, doubles to 0.8 when sprinting and falls to 0.34 when
        // crouch-walking.
        Assert.Equal(0.4f, P.GetBloomMod(), 3);
        Program.Run("W LeftShift *3");
        Assert.Equal(0.8f, P.GetBloomMod(), 3);
        Program.Run("W C *3");
        Assert.Equal(0.34f, P.GetBloomMod(), 3);
    }

    [Fact]
    public void DodgeNeedsChargeRecoveryAndMovement()
    {
        Program.Run("X");
        Program.Run("W *10");
        // At spawn the dodge is not charged, so X adds nothing to the walk.
        Assert.Equal(1f, Z, 2);
        Program.Run("*60");
        Program.Run("X");
        Program.Run("*10");
        // Standing still, X spends no charge.
        Assert.Equal(1f, Bar("Dodge"), 2);
        Program.Run("X");
        Program.Run("W *10");
        Program.Run("X");
        Program.Run("W *5");
        // Z is 1 from the first walk, plus 3 for the dodge and 0.5 for five walking frames, so the
        // second X, pressed right after the first, gave no dodge.
        Assert.Equal(4.5f, Z, 2);
        Program.Run("*60");
        Assert.Equal(1f, Bar("Dodge"), 2);
    }

    [Fact]
    public void SlideNeedsSprintCrouchAndGroundThenCoolsDown()
    {
        Program.Run("Space");
        Program.Run("W LeftShift C");
        float z = Z;
        Program.Run("C *10");
        // Crouching in the air does not slide.
        Assert.Equal(z, Z, 2);
        Program.Run("*60");
        Program.Run("W C");
        z = Z;
        Program.Run("C *10");
        // Crouching without sprint does not slide.
        Assert.Equal(z, Z, 2);
        Program.Run("W LeftShift C");
        z = Z;
        Program.Run("C *10");
        // Sprint plus crouch on the ground slides more than one unit.
        Assert.True(Z > z + 1);
        Program.Run("C *40");
        Program.Run("W LeftShift C");
        z = Z;
        Program.Run("C *10");
        // A slide right after another does not move, so slides have a cooldown.
        Assert.Equal(z, Z, 2);
    }

    [Fact]
    public void DamageHitsOnlyTheOwnersPlayer()
    {
        Player mine = P, other = Other;
        // An RPC to All on the other client's view only hits that player, while the same RPC on
        // the local view destroys the local one.
        other.photonView.RPC("TakeDamage", RpcTarget.All, 100f);
        mine.photonView.RPC("TakeDamage", RpcTarget.All, 100f);
        Program.Run("");
        Assert.True(other != null);
        Assert.True(mine == null);
    }
}
