/*
 * Keeps one weapon's settings and counts its loaded and reserve rounds. Both counts start at zero,
 * so InitGun must run before firing or reloading.
 */
using UnityEngine;

namespace Com.PritaNix.Shooter01
{
    public class Gun : ScriptableObject
    {
        public GameObject prefab;

        //Firing
        public int bursts;
        public int pellets;
        public float damage;
        public float rof;
        public float bloom;
        public float bloomMod;
        public float recoil;
        public float kickback;
        public float ADSRecoilMod;

        //Aiming
        public float ads;
        public float mainFov;
        public float ADSFov;
        public float ADSSway;

        //Ammo
        public int ammo;
        public int clipSize;
        public float reloadSpeed;
        private int curClip;
        private int curAmmo;

        //Effects
        public bool recoveryAnim;
        public AudioClip gunshotSound;
        public float pitchRandomiser;
        public float shotVolume;

        public void InitGun()
        {
            curAmmo = ammo;
            curClip = clipSize;
        }

        public bool FireBullet()
        {
            // An empty clip refuses the shot and leaves the count unchanged.
            if (curClip <= 0) return false;
            curClip--;
            return true;
        }

        public void ReloadGun()
        {
            // Moves as many reserve rounds as the clip lacks, capped by the reserve. A clip of 6
            // holding 2, with 3 in reserve, ends with 5 loaded and 0 left.
            int t_fill = Mathf.Min(clipSize - curClip, curAmmo);
            curClip += t_fill;
            curAmmo -= t_fill;
        }

        public int GetClip()
        {
            // Gives the clip's capacity, not the rounds now in it.
            return clipSize;
        }

        public int GetCurClip()
        {
            return curClip;
        }

        public int GetCurAmmo()
        {
            return curAmmo;
        }
    }
}
