/*
 * Manages a player's guns over the network. The owning client reads keys and mouse and sends
 * Equip, Shoot and ReloadRPC to all clients. Each copy then creates the same model, plays the same
 * effects and runs the same reload timing. Index 10 means no gun: Equip destroys the current model
 * without creating one, and firing, pose easing and ammo numbers are skipped. Shots cast rays from
 * the player's normal camera, with spread from bloomCooldown and Player.GetBloomMod. Only the
 * owner's rays deal damage or show the hitmarker.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Com.PritaNix.Shooter01
{
    public class Weapon : MonoBehaviourPunCallbacks
    {
        public Gun[] loadout;
        public Transform weaponParent;
        /// <summary>
        /// Starts at -1 so the first Equip(0) is not rejected as re-equipping the same index.
        /// </summary>
        private int cIndex = -1;
        [HideInInspector]
        public Gun currentGunData;
        /// <summary>
        /// Set by Aim; Shoot reads it to scale recoil by the gun's ADSRecoilMod.
        /// </summary>
        private bool ADSState = false;

        public GameObject bulletHole;
        public LayerMask shootable;
        /// <summary>
        /// Seconds left before the next shot, set to 60 / rof by Shoot.
        /// </summary>
        private float cooldown;
        /// <summary>
        /// Spread multiplier. Each shot adds 30% of bloomMod, up to bloomMod, and it decays at 2 ×
        /// deltaTime once the fire cooldown has run out.
        /// </summary>
        private float bloomCooldown;

        private GameObject currentEquip;

        private bool isReloading;

        /// <summary>
        /// Copied from the gun's bursts: 0 fires once per click, 1 fires while held, and higher
        /// values fire that many shots per click.
        /// </summary>
        private int fireMode;
        /// <summary>
        /// Shots still to fire in the current burst; zero means no burst is running.
        /// </summary>
        private int curBurst;
        private float burstCD;
        private float curBurstCD;

        public AudioSource sfx;
        
        private Image hitmarkerImage;
        public float hitmarkerWait;
        /// <summary>
        /// Seconds the hitmarker stays opaque before it starts to fade.
        /// </summary>
        private float curHitmarkerWait;
        public AudioClip hitmarkerSound;

        private Player stPlayer;

        // Start is called before the first frame update
        void Start()
        {
            stPlayer = GetComponent<Player>();
            // Every gun in the loadout is initialized on every copy before the first Equip.
            foreach (Gun a in loadout) a.InitGun();

            if (photonView.IsMine)
            {
                // Only the owner picks the first gun; the RPC reaches all clients, including this
                // one.
                photonView.RPC("Equip", RpcTarget.All, 0);
                curBurst = 0;
                hitmarkerImage = GameObject.Find("HUD/Hitmarker/Image").GetComponent<Image>();
                // Zero alpha hides the hitmarker until a hit.
                hitmarkerImage.color = new Color(1, 1, 1, 0);
                curHitmarkerWait = 0;
            }
        }

 

        // Update is called once per frame
        void Update()
        {
            // Remote copies only ease the model back to rest after recoil kick; all code after
            // this point runs for the owner only.
            if (!photonView.IsMine && cIndex < 10 && cIndex >= 0)
            {
                currentEquip.transform.localPosition = Vector3.Lerp(currentEquip.transform.localPosition, Vector3.zero, Time.deltaTime * 8f);
            }
            else
            { 
                if (!photonView.IsMine)
                {
                    return;
                }

                if (Paused.pauseState) return;


                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    photonView.RPC("Equip", RpcTarget.All, 0);
                }
                else if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    photonView.RPC("Equip", RpcTarget.All, 1);
                }
                else if (Input.GetKeyDown(KeyCode.Alpha3))
                {
                    photonView.RPC("Equip", RpcTarget.All, 2);
                }
                else if (Input.GetKeyDown(KeyCode.Z))
                {
                    // Index 10 unequips: no model is created.
                    photonView.RPC("Equip", RpcTarget.All, 10);
                }

                if(Input.GetKeyDown(KeyCode.R))
                {
                    // A manual reload is sent to all clients so every copy plays the animation and
                    // refills.
                    photonView.RPC("ReloadRPC", RpcTarget.All);
                }

                if (cIndex < 10 && cIndex >= 0)
                {
                    // Sprinting blocks all firing and moves the model to its sprint pose.
                    if (stPlayer.CurrentlySprinting())
                    {
                        SprintPos(true);
                        
                    }
                    else
                    {
                        if (fireMode == 0)
                        {
                            if (Input.GetMouseButtonDown(0) && cooldown <= 0 && !isReloading)
                            {
                                // An empty clip on a click starts a reload instead of shooting.
                                if (currentGunData.FireBullet())
                                    photonView.RPC("Shoot", RpcTarget.All);
                                else
                                    StartCoroutine(Reload());
                            }
                        }
                        else if (fireMode == 1)
                        {
                            if (Input.GetMouseButton(0) && cooldown <= 0 && !isReloading)
                            {
                                if (currentGunData.FireBullet())
                                    photonView.RPC("Shoot", RpcTarget.All);
                                else
                                    StartCoroutine(Reload());
                            }
                        }
                        else
                        {
                            // A click arms curBurst with fireMode shots. Later frames fire one
                            // shot per elapsed cooldown until curBurst reaches zero, the clip runs
                            // dry, or a reload begins. For example, fireMode 3 gives three shots
                            // per click.
                            if (curBurst == 0)
                            {
                                if (Input.GetMouseButtonDown(0) && cooldown <= 0 && !isReloading)
                                {
                                    curBurst = fireMode;
                                }
                            }
                            else
                            {
                                if (cooldown <= 0 && !isReloading)
                                {
                                    if (currentGunData.FireBullet())
                                    {
                                        photonView.RPC("Shoot", RpcTarget.All);
                                        curBurst--;
                                    }
                                    else
                                    {
                                        // An empty clip mid-burst reloads on all clients and
                                        // cancels the rest of the burst.
                                        photonView.RPC("ReloadRPC", RpcTarget.All);
                                        curBurst = 0;
                                    }
                                }
                                else if (isReloading)
                                {
                                    curBurst = 0;
                                }
                            }
                        }
                    }

                    currentEquip.transform.localPosition = Vector3.Lerp(currentEquip.transform.localPosition, Vector3.zero, Time.deltaTime * 8f);

                    if (cooldown > 0)
                    {
                        // During a burst the cooldown drains 1.5× faster. For example, rof 600
                        // gives 0.1 s between normal shots but about 0.067 s inside a burst.
                        if (curBurst > 0)
                        {
                            cooldown -= Time.deltaTime * 1.5f;
                        }
                        else
                        {
                            cooldown -= Time.deltaTime;
                        }
                    }
                    else
                    {
                        if (bloomCooldown > 0)
                        {
                            // Spread shrinks only once the fire cooldown is over, so sustained
                            // fire keeps it high.
                            bloomCooldown -= Time.deltaTime * 2f;
                        }
                    }
                }

                // The hitmarker stays opaque for hitmarkerWait, then fades toward transparent by 5
                // × deltaTime of the gap each frame.
                if (curHitmarkerWait > 0)
                {
                    curHitmarkerWait -= Time.deltaTime;
                }
                else if (hitmarkerImage.color.a >= 0)
                {
                    hitmarkerImage.color = Color.Lerp(hitmarkerImage.color, new Color(1, 1, 1, 0), Time.deltaTime * 5);
                }

            }
        }

        /// <summary>
        /// Runs on all clients. Re-equipping the current index does nothing. Switching guns stops
        /// every coroutine on this component, so a running reload never refills.
        /// </summary>
        [PunRPC]
        private void Equip(int index)
        {
            if (index == cIndex)
                return;

            if (currentEquip != null)
            {
                if(isReloading)
                {
                    StopAllCoroutines();
                    isReloading = false;
                }

                Destroy(currentEquip);
            }

            cIndex = index;

            if (index < 10)
            {
                // The model is parented to weaponParent and reset to its local origin and
                // rotation.
                GameObject t_obj = Instantiate(loadout[index].prefab, weaponParent.position, weaponParent.rotation, weaponParent);
                t_obj.transform.localPosition = Vector3.zero;
                t_obj.transform.localEulerAngles = Vector3.zero;
                // Only the owner's model reacts to mouse sway.
                t_obj.GetComponent<Sway>().isMine = photonView.IsMine;

                fireMode = loadout[cIndex].bursts;

                // The owner's model goes on layer 10 and other copies on layer 0, across the whole
                // hierarchy.
                if (photonView.IsMine)
                    RecursiveLayerSet(t_obj, 10);
                else
                    RecursiveLayerSet(t_obj, 0);

                // Restarts the Equip animation from its first frame.
                t_obj.GetComponent<Animator>().Play("Equip", 0, 0f);

                currentEquip = t_obj;
                currentGunData = loadout[index];
            }
        }

        private void RecursiveLayerSet(GameObject target, int layer)
        {
            target.layer = layer;

            foreach (Transform child in target.transform)
                RecursiveLayerSet(child.gameObject, layer);
        }

        /// <summary>
        /// Player calls this every physics step. It moves the model's Root child toward States/ADS
        /// or States/Hip by ads × deltaTime of the gap. When sprinting without aiming it leaves the
        /// pose to SprintPos.
        /// </summary>
        public void Aim(bool isADS, bool isSprint)
        {
            if (!currentEquip) return;

            Transform t_anchor = currentEquip.transform.Find("Root");
            Transform t_state_ads = currentEquip.transform.Find("States/ADS");
            Transform t_state_hip = currentEquip.transform.Find("States/Hip");

            if (isADS && !isReloading)
            {
                t_anchor.position = Vector3.Lerp(t_anchor.position, t_state_ads.position, Time.deltaTime * currentGunData.ads);
                t_anchor.rotation = Quaternion.Lerp(t_anchor.rotation, t_state_ads.rotation, Time.deltaTime * currentGunData.ads);
                ADSState = true;
            }
            else if (!isSprint)
            {
                t_anchor.position = Vector3.Lerp(t_anchor.position, t_state_hip.position, Time.deltaTime * currentGunData.ads);
                t_anchor.rotation = Quaternion.Lerp(t_anchor.rotation, t_state_hip.rotation, Time.deltaTime * currentGunData.ads);
                ADSState = false;
            }
        }

        /// <summary>
        /// Needs the same Root and States children as Aim; a running reload holds the model in the
        /// hip pose.
        /// </summary>
        private void SprintPos(bool isSprint)
        {
            if (!currentEquip) return;

            Transform t_anchor = currentEquip.transform.Find("Root");
            Transform t_state_sprint = currentEquip.transform.Find("States/Sprint");
            Transform t_state_hip = currentEquip.transform.Find("States/Hip");

            if (isSprint && !isReloading)
            {
                t_anchor.position = Vector3.Lerp(t_anchor.position, t_state_sprint.position, Time.deltaTime * currentGunData.ads);
                t_anchor.rotation = Quaternion.Lerp(t_anchor.rotation, t_state_sprint.rotation, Time.deltaTime * currentGunData.ads);
            }
            else
            {
                t_anchor.position = Vector3.Lerp(t_anchor.position, t_state_hip.position, Time.deltaTime * currentGunData.ads);
                t_anchor.rotation = Quaternion.Lerp(t_anchor.rotation, t_state_hip.rotation, Time.deltaTime * currentGunData.ads);
            }
        }

        [PunRPC]
        private void Shoot()
        {
            // Every client casts from its copy's Cameras/NormalCamera child.
            Transform t_spawn = transform.Find("Cameras/NormalCamera");

            //Bloom
            float stBloomMod = 1f;

            // Single-bullet guns scale spread by the player's movement. Multi-pellet guns reset
            // bloomCooldown to full bloomMod, so every pellet spreads fully.
            if (currentGunData.pellets <= 1)
                stBloomMod = stPlayer.GetBloomMod();
            else
                bloomCooldown = currentGunData.bloomMod;

            //Loop for number of pellets
            for (int ii = 0; ii < Mathf.Max(1, currentGunData.pellets); ii++)
            {
                //Bloom
                Vector3 bloom = t_spawn.position + t_spawn.forward * 1000f;
                // The point 1000 units ahead is shifted by random amounts up to bloom ×
                // bloomCooldown × stBloomMod along up and right, then turned back into a
                // direction. For example, an offset of 10 is about 0.57°.
                bloom += Random.Range(-currentGunData.bloom * bloomCooldown * stBloomMod, currentGunData.bloom * bloomCooldown * stBloomMod) * t_spawn.up;
                bloom += Random.Range(-currentGunData.bloom * bloomCooldown * stBloomMod, currentGunData.bloom * bloomCooldown * stBloomMod) * t_spawn.right;
                bloom -= t_spawn.position;
                bloom.Normalize();

                RaycastHit hit = new RaycastHit();

                //Raycast
                if (Physics.Raycast(t_spawn.position, bloom, out hit, 1000f, shootable))
                {
                    // The hole sits 0.001 units off the surface and faces out along the normal; it
                    // is removed after 10 s.
                    GameObject t_newHole = Instantiate(bulletHole, hit.point + hit.normal * 0.001f, Quaternion.identity);
                    t_newHole.transform.LookAt(hit.point + hit.normal);
                    Destroy(t_newHole, 10f);

                    // Damage and hitmarker come only from the shooter's own client, so other
                    // copies draw holes without repeating the damage.
                    if (photonView.IsMine)
                    {
                        //Hit Player
                        if (hit.collider.gameObject.layer == 11)
                        {
                            // Goes to the struck root's PhotonView on all clients and is handled
                            // by the TakeDamage RPC below, which applies the damage only on the
                            // victim's owner.
                            hit.collider.transform.root.gameObject.GetPhotonView().RPC("TakeDamage", RpcTarget.All, currentGunData.damage);
                            hitmarkerImage.color = Color.white;
                            sfx.PlayOneShot(hitmarkerSound);
                            curHitmarkerWait = hitmarkerWait;
                        }
                        else if (hit.collider.gameObject.layer == 12)
                        {
                            hitmarkerImage.color = Color.white;
                            sfx.PlayOneShot(hitmarkerSound);
                            curHitmarkerWait = hitmarkerWait;
                        }
                    }
                }
            }

            float cbloomMod = currentGunData.bloomMod;
            // For example, rof 600 gives 60 / 600 = 0.1 s between shots.
            cooldown = 1f / (currentGunData.rof / 60f);
            // For example, with bloomMod 1 and starting from 0, shots raise spread to 0.3, 0.6,
            // 0.9 and then cap at 1.0.
            bloomCooldown += cbloomMod * 0.3f;
            if (bloomCooldown > cbloomMod)
                bloomCooldown = cbloomMod;

            sfx.clip = currentGunData.gunshotSound;
            // Pitch is centred on 1 - pitchRandomiser with ±pitchRandomiser. For example, 0.1
            // gives a range of 0.8 to 1.0.
            sfx.pitch = 1 - currentGunData.pitchRandomiser + Random.Range(-currentGunData.pitchRandomiser, currentGunData.pitchRandomiser);
            sfx.volume = currentGunData.shotVolume;
            sfx.PlayOneShot(sfx.clip);

            //Recoil
            float ADSRecoilMod = 1;
            if (ADSState)
            {
                ADSRecoilMod = loadout[cIndex].ADSRecoilMod;
            }

            // Recoil tips the model up by recoil degrees, times ADSRecoilMod while aiming.
            // Kickback pushes it back along its forward axis, and Update eases the position back
            // to rest.
            currentEquip.transform.Rotate(-currentGunData.recoil * ADSRecoilMod, 0, 0);
            currentEquip.transform.position -= currentEquip.transform.forward * currentGunData.kickback;

            if (currentGunData.recoveryAnim) currentEquip.GetComponent<Animator>().Play("Recovery", 0, 0f);
        }

        [PunRPC]
        private void TakeDamage(float pdmg)
        {
            // Player.TakeDamage ignores the call except on the owning client.
            stPlayer.TakeDamage(pdmg);
        }

        [PunRPC]
        private void ReloadRPC()
        {
            StartCoroutine(Reload());
        }

        IEnumerator Reload()
        {
            // A reload needs a gun equipped, reserve ammo left, a current clip different from
            // GetClip, and no reload already running.
            if (cIndex < 10 && currentGunData.GetCurAmmo() > 0 && currentGunData.GetClip() != currentGunData.GetCurClip() && !isReloading)
            {
                isReloading = true;

                if (currentEquip.GetComponent<Animator>())
                {
                    currentEquip.GetComponent<Animator>().Play("Reload", 0, 0f);
                }
                else
                {
                    Debug.Log("No Reload");
                }

                // The refill happens only if the same index is still equipped when the wait ends.
                int tempIndex = cIndex;

                yield return new WaitForSeconds(currentGunData.reloadSpeed);
                if (tempIndex == cIndex)
                {
                    currentGunData.ReloadGun();
                }

                // Cleared even when the refill was skipped, so firing and aiming resume.
                isReloading = false;
            }
            else
                yield break;
        }

        public void RefreshAmmo(Text pCurAmmo, Text pCurClip)
        {
            if (cIndex < 10 && cIndex >= 0)
            {
                // D2 and D3 zero-pad the numbers. For example, 7 of 30 shows "07 / 30" and a
                // reserve of 90 shows "Total: 090".
                pCurClip.text = currentGunData.GetCurClip().ToString("D2") + " / " + currentGunData.GetClip().ToString("D2");
                pCurAmmo.text = "Total: " + currentGunData.GetCurAmmo().ToString("D3");
            }
            else
            {
                pCurClip.text = " -- / --";
                pCurAmmo.text = "Total: ---";
            }
        }

        /// <summary>
        /// Player reads this to skip the aim speed penalty and the zoom during a reload.
        /// </summary>
        public bool getReloadState()
        {
            return isReloading;
        }

    }
}
