/*
 * Runs a networked first-person player. On the owning client, FixedUpdate reads input each physics
 * step and sets the rigidbody velocity. It also runs the sprint, crouch, slide, jump and dodge
 * states, blends camera field of view and height, and bobs the weapon. Other clients only ease the
 * weapon pitch received through OnPhotonSerializeView. Crouch collider swaps go through the
 * SetCrouch RPC so every copy uses the same collider. The Weapon on the same object is read for
 * reload state, gun data and ammo text, and it calls back into CurrentlySprinting and GetBloomMod.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Com.PritaNix.Shooter01
{
    public class Player : MonoBehaviourPunCallbacks, IPunObservable
    {
        //Movement
        public float speed;
        /// <summary>
        /// Magnitude of the rigidbody velocity after each owner FixedUpdate, vertical part
        /// included; GetBloomMod reads it.
        /// </summary>
        public float curSpeed;
        /// <summary>
        /// Base field of view. Sprinting multiplies it by fovMod, and aiming by the gun's mainFov
        /// for the normal camera and ADSFov for the weapon camera.
        /// </summary>
        public float fov;
        public float fovMod;
        /// <summary>
        /// Force added straight up on a jump, with the default force mode.
        /// </summary>
        public float jumpMod;
        public float sprintMod;
        /// <summary>
        /// Speed multiplier while crouched; it stacks on any sprint or aim multiplier applied
        /// earlier in the same step.
        /// </summary>
        public float crouchMod;
        /// <summary>
        /// Whether this client has asked for the crouch collider. Each change moves weaponCurPos by
        /// camChange, so going down and back up leaves no net offset.
        /// </summary>
        private bool crouchActive = false;

        //Health
        public float maxHP;
        /// <summary>
        /// Changed only on the owning client, in TakeDamage.
        /// </summary>
        private float curHP;

        /// <summary>
        /// Start of a 0.15 unit downward ray against the ground layers; a hit counts as grounded.
        /// </summary>
        public Transform groundDetector;
        public LayerMask ground;

        //UI
        private Transform UI_HPBar;
        private Text UI_CurAmmo;
        private Text UI_CurClip;

        //Cameras
        public Camera normalCam;
        public Camera weaponCam;
        public GameObject camParent;

        //Colliders
        public GameObject standColl;
        public GameObject crouchColl;
        public GameObject playerMesh;

        //Weapon
        public Transform weaponParent;
        /// <summary>
        /// Weapon parent's local position at Start. weaponCurPos starts here, shifts by camChange
        /// as crouch or slide begins and ends, and headbob is added on top of it.
        /// </summary>
        private Vector3 weaponOrigin;
        private Vector3 weaponCurPos;
        private Vector3 targetWeaponBob;
        /// <summary>
        /// Headbob phase, advanced every grounded, non-sliding step.
        /// </summary>
        private float movementCounter;

        private Rigidbody rig;
        private Manager manager;
        private Weapon weapon;

        //Slide
        private bool slideActive = false;
        /// <summary>
        /// Slide length in seconds; slideCur counts down from it.
        /// </summary>
        public float slideTime;
        public float slideMod;
        /// <summary>
        /// Seconds after a slide ends before another one may start; slideCurCD counts down from it.
        /// </summary>
        public float slideCD;
        private float slideCur;
        private float slideCurCD = 0f;
        /// <summary>
        /// World-space direction frozen when the slide starts; input is ignored until the slide
        /// ends.
        /// </summary>
        private Vector3 slideDir;
        private Vector3 camOrigin;
        /// <summary>
        /// How far the cameras and weapon drop while crouched or sliding.
        /// </summary>
        public float camChange;
        private bool isSprinting;
        private bool isAiming;

        //Tilting
        [HideInInspector]
        public float aimAngle;

        /// <summary>
        /// True during the short speed boost of a dodge.
        /// </summary>
        private bool isDodging;
        public float dodgeForce;
        /// <summary>
        /// Seconds of cooldown per recharged dodge charge.
        /// </summary>
        public float dodgeCooldown;
        /// <summary>
        /// Maximum stored dodge charges; curDodgeCharges refills toward it one at a time.
        /// </summary>
        public float dodgeCharges;
        /// <summary>
        /// Seconds after a dodge before another dodge is allowed and before the recharge timer
        /// runs.
        /// </summary>
        public float dodgeRecovery;
        public float dodgeTime;
        private Transform UI_dodgeBar;
        private float curDodgeCharges;
        private float currentDodgeTime;
        private float currentDodgeRecovery;
        private float currentDodgeCooldown;
        /// <summary>
        /// Set by Update on an X press and consumed by the next FixedUpdate, so a press that lands
        /// between physics steps still counts.
        /// </summary>
        private bool coyoteDodge;
        private bool coyoteJump;

        //Netcode
        public void OnPhotonSerializeView(PhotonStream pStream, PhotonMessageInfo pMessage)
        {
            // Pitch travels as an int in hundredths of a degree. For example, 35.678° is sent as
            // 3567 and read back as 35.67. localEulerAngles stays in 0 to 360, so a small upward
            // tilt arrives as a value near 360.
            if (pStream.IsWriting)
            {
                pStream.SendNext((int)(weaponParent.transform.localEulerAngles.x * 100f));
            }
            else
            {
                aimAngle = (int)pStream.ReceiveNext() / 100f;
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            // Needs a scene object named Manager; TakeDamage uses it to respawn.
            manager = GameObject.Find("Manager").GetComponent<Manager>();
            weapon = GetComponent<Weapon>();
            curHP = maxHP;
            // Only the owner's cameras are active, so each client views the game through its own
            // player.
            camParent.SetActive(photonView.IsMine);

            if (!photonView.IsMine)
            {
                // Weapon.Shoot treats a hit on layer 11 as a player hit and sends damage to the
                // struck object's root.
                gameObject.layer = 11;
                standColl.layer = 11;
                crouchColl.layer = 11;
                //Set Mesh
                ChangeLayerRecursively(playerMesh.transform, 11);
            }

            if (Camera.main)
            {
                // Disables the scene camera returned by Camera.main, if there is one.
                Camera.main.enabled = false;
            }

            rig = GetComponent<Rigidbody>();
            weaponOrigin = weaponParent.localPosition;
            weaponCurPos = weaponOrigin;

            if (photonView.IsMine)
            {
                // HUD lookups run only for the owner. On remote copies these fields stay null,
                // which is why Update and FixedUpdate skip the HUD for them.
                UI_dodgeBar = GameObject.Find("HUD/Dodge/Bar").transform;
                UI_HPBar = GameObject.Find("HUD/Health/Bar").transform;
                UI_CurAmmo = GameObject.Find("HUD/AmmoCounters/AmmoCur").GetComponent<Text>();
                UI_CurClip = GameObject.Find("HUD/AmmoCounters/AmmoClip").GetComponent<Text>();

                UIUpdateHPBar(maxHP);
                weapon.RefreshAmmo(UI_CurAmmo, UI_CurClip);
            }

            // Reference height; crouch and slide lerp the cameras toward this point lowered by
            // camChange.
            camOrigin = normalCam.transform.localPosition;
        }

        // Update is called once per frame
        void Update()
        {
            // Remote copies only ease the weapon pitch; keys and HUD are handled by the owner.
            if (!photonView.IsMine)
            {
                RefreshMPState();
            }
            else
            {
                //Test Killing
                if (Input.GetKeyDown(KeyCode.K)) TakeDamage(maxHP * 0.25f);

                // GetKeyDown is latched here because FixedUpdate may run zero or several times per
                // frame.
                if (Input.GetKeyDown(KeyCode.X)) coyoteDodge = true;

                //UI Refreshes
                bool pause = Input.GetKeyDown(KeyCode.Escape);
                if (pause)
                {
                    // Needs a scene object named Paused.
                    GameObject.Find("Paused").GetComponent<Paused>().TogglePause();
                }
                // Called every frame, so the bar eases toward curHP rather than jumping to it.
                UIUpdateHPBar(curHP);
                weapon.RefreshAmmo(UI_CurAmmo, UI_CurClip);
            }
        }

        void FixedUpdate()
        {
            // All movement is simulated by the owner; remote copies move through whatever Photon
            // syncs.
            if (!photonView.IsMine) return;
            float hMove = Input.GetAxisRaw("Horizontal");
            float vMove = Input.GetAxisRaw("Vertical");

            //Controls
            bool sprint = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            bool jump = Input.GetKey(KeyCode.Space);
            bool crouch = Input.GetKey(KeyCode.C) || Input.GetKey(KeyCode.RightAlt);
            bool aim = Input.GetMouseButton(1);

            // Taking and clearing the latch means one press gives at most one dodge attempt.
            bool dodge = coyoteDodge;
            if (dodge) coyoteDodge = false;

            //States
            bool isGrounded = Physics.Raycast(groundDetector.position, Vector3.down, 0.15f, ground);
            bool isJumping = jump && isGrounded;
            // Sprint needs forward input and no slide in progress.
            isSprinting = sprint && vMove > 0 && !slideActive;

            // A slide starts from a grounded sprint with crouch held; the slide cooldown is
            // checked later, before the slide starts.
            bool isSlide = isSprinting && crouch && !slideActive && isGrounded;
            // Crouch input is ignored while sprinting or sliding; crouching during a sprint starts
            // a slide instead.
            bool isCrouching = !slideActive && crouch && !isSprinting;

            isAiming = aim && !isSprinting;

            //Overrides for pause
            if (Paused.pauseState)
            {
                // Paused clears every input and state, so horizontal motion stops and any crouch
                // is released. Vertical velocity is still carried over, so gravity keeps acting.
                hMove = 0f;
                vMove = 0f;
                sprint = false;
                jump = false;
                crouch = false;
                isGrounded = false;
                isJumping = false;
                isSprinting = false;
                isSlide = false;
                isCrouching = false;
                isAiming = false;
            }

            if (isJumping)
            {
                // Jumping from a crouch stands up first and returns the camChange that the crouch
                // took from the weapon offset.
                if (crouchActive)
                {
                    photonView.RPC("SetCrouch", RpcTarget.All, false);
                    weaponCurPos += Vector3.up * camChange;
                    crouchActive = false;
                }
                rig.AddForce(Vector3.up * (jumpMod));
                // Zeroing slideCur makes the slide branch below end any slide within this same
                // step.
                slideCur = 0f;
            }

            Vector3 dir = Vector3.zero;
            float adjSpeed = speed;
            if (!slideActive)
            {
                dir = new Vector3(hMove, 0, vMove);
                // Keeps diagonal input from moving faster than straight input; with no input the
                // zero vector stays zero.
                dir.Normalize();

                if (isSprinting)
                {
                    adjSpeed *= sprintMod;
                    // Each step closes 6 × deltaTime of the remaining gap. At a 0.02 s step that
                    // is 12% per step.
                    normalCam.fieldOfView = Mathf.Lerp(normalCam.fieldOfView, fov * fovMod, Time.deltaTime * 6.0f);
                    // fov × (60 / fov) is 60, so outside aiming the weapon camera eases back to
                    // 60.
                    weaponCam.fieldOfView = Mathf.Lerp(weaponCam.fieldOfView, fov * (60 / fov), Time.deltaTime * 6.0f);
                }
                else if (isAiming && !weapon.getReloadState())
                {
                    // Aiming moves at 75% speed, but only while no reload is running.
                    adjSpeed *= 0.75f;
                    normalCam.fieldOfView = Mathf.Lerp(normalCam.fieldOfView, fov * weapon.currentGunData.mainFov, Time.deltaTime * 6.0f);
                    weaponCam.fieldOfView = Mathf.Lerp(weaponCam.fieldOfView, fov * weapon.currentGunData.ADSFov, Time.deltaTime * 6.0f);
                }
                else
                {
                    normalCam.fieldOfView = Mathf.Lerp(normalCam.fieldOfView, fov, Time.deltaTime * 6.0f);
                    weaponCam.fieldOfView = Mathf.Lerp(weaponCam.fieldOfView, fov * (60 / fov), Time.deltaTime * 6.0f);
                }

                if (crouchActive)
                {
                    adjSpeed *= crouchMod;
                }

                // Turns local input into world space so forward follows the player's facing.
                dir = transform.TransformDirection(dir);
            }
            else
            {
                dir = slideDir;
                // Full slideMod until 0.4 s remain, then 65% of it. For example, slideMod 2 gives
                // 2× and then 1.3×.
                if (slideCur > 0.4) adjSpeed *= slideMod; else adjSpeed *= slideMod * 0.65f;

                slideCur -= Time.deltaTime;
                // Ending a slide restores the standing collider and weapon height and starts the
                // cooldown.
                if (slideCur <= 0)
                {
                    slideActive = false;
                    weaponCurPos += Vector3.up * camChange;
                    photonView.RPC("SetCrouch", RpcTarget.All, false);
                    slideCurCD = slideCD;
                }

                // Aiming during a slide still narrows the field of view but adds no speed penalty.
                if (isAiming && !weapon.getReloadState())
                {
                    normalCam.fieldOfView = Mathf.Lerp(normalCam.fieldOfView, fov * weapon.currentGunData.mainFov, Time.deltaTime * 6.0f);
                    weaponCam.fieldOfView = Mathf.Lerp(weaponCam.fieldOfView, fov * weapon.currentGunData.ADSFov, Time.deltaTime * 6.0f);
                }
            }
            // Called every step so the gun model keeps easing toward its ADS or hip pose.
            weapon.Aim(isAiming, isSprinting);




            //Dodging

            if (dodge)
            {
                // A dodge needs a charge, a full recovery window and some movement input.
                if (curDodgeCharges > 0 && currentDodgeRecovery >= dodgeRecovery && (hMove != 0 || vMove != 0))
                {
                    isDodging = true;
                    currentDodgeRecovery = 0;
                    currentDodgeCooldown = 0;
                    currentDodgeTime = dodgeTime;
                    curDodgeCharges -= 1;
                }
                else
                {
                    isDodging = false;
                }
            }

            if (isDodging && currentDodgeTime > 0)
            {
                // The dodge boost lasts dodgeTime seconds, clamped so it never goes below zero.
                currentDodgeTime = Mathf.Max(0, currentDodgeTime - Time.deltaTime);
            }
            else if (currentDodgeTime <= dodgeTime)
            {
                // After a dodge, recovery fills first. Only then does the cooldown run, adding one
                // charge each time it fills, up to dodgeCharges. For example, recovery 0.5 and
                // cooldown 2 give a new charge 2.5 s after a dodge, then one every 2 s.
                isDodging = false;
                if (currentDodgeRecovery < dodgeRecovery)
                {
                    currentDodgeRecovery = Mathf.Min(dodgeRecovery, currentDodgeRecovery + Time.deltaTime);
                }
                else if (currentDodgeRecovery >= dodgeRecovery)
                {
                    currentDodgeCooldown = Mathf.Min(dodgeCooldown, currentDodgeCooldown + Time.deltaTime);
                    if (curDodgeCharges < dodgeCharges && currentDodgeCooldown >= dodgeCooldown)
                    {
                        curDodgeCharges += 1;
                        currentDodgeCooldown = 0;
                    }
                }
            }

            // Width is whole charges plus the cooldown fraction, over the maximum, capped at 1.
            // For example, 1 of 3 charges with half a cooldown done gives (1 + 0.5) / 3 = 0.5.
            UI_dodgeBar.localScale = new Vector3(Mathf.Min(1, ((curDodgeCharges + currentDodgeCooldown / dodgeCooldown) / dodgeCharges)), 1, 1);




            // Horizontal velocity is dir × adjSpeed × deltaTime, so speed 500 at a 0.02 s step
            // gives 10 units/s. The vertical velocity is kept so jumps and gravity carry over.
            Vector3 movement = dir * adjSpeed * Time.deltaTime;
            if (isDodging) movement *= dodgeForce;
            movement.y = rig.velocity.y;
            rig.velocity = movement;

            curSpeed = rig.velocity.magnitude;

            // The slide starts after this step's velocity is set, so its speed applies from the
            // next step; dir is already in world space here.
            if (isSlide && slideCurCD <= 0f)
            {
                photonView.RPC("SetCrouch", RpcTarget.All, true);
                slideActive = true;
                slideDir = dir;
                slideCur = slideTime;

                weaponCurPos += Vector3.down * camChange;
            }

            if (slideActive || crouchActive)
            {
                normalCam.transform.localPosition = Vector3.Lerp(normalCam.transform.localPosition, camOrigin + Vector3.down * camChange, Time.deltaTime * 6.0f);
                weaponCam.transform.localPosition = Vector3.Lerp(weaponCam.transform.localPosition, camOrigin + Vector3.down * camChange, Time.deltaTime * 6.0f);
            }
            else
            {
                normalCam.transform.localPosition = Vector3.Lerp(normalCam.transform.localPosition, camOrigin, Time.deltaTime * 6.0f);
                weaponCam.transform.localPosition = Vector3.Lerp(weaponCam.transform.localPosition, camOrigin, Time.deltaTime * 6.0f);
            }

            // The crouch collider follows isCrouching. Both transitions shift weaponCurPos by
            // camChange in opposite directions.
            if (!isCrouching && crouchActive)
            {
                photonView.RPC("SetCrouch", RpcTarget.All, false);
                weaponCurPos += Vector3.up * camChange;
                crouchActive = false;
            }
            else if (isCrouching && !crouchActive)
            {
                photonView.RPC("SetCrouch", RpcTarget.All, true);
                weaponCurPos += Vector3.down * camChange;
                crouchActive = true;
            }

            if (!slideActive && isGrounded)
            {
                // Each state sets a bob size and how fast the phase grows per step: idle adds only
                // deltaTime, sprint adds deltaTime + 0.14.
                if (hMove == 0 && vMove == 0)
                {
                    Headbob(movementCounter, 0.02f);
                    movementCounter += Time.deltaTime;
                }
                else if (isSprinting)
                {
                    Headbob(movementCounter, 0.05f);
                    movementCounter += Time.deltaTime + 0.14f;
                }
                else if (!crouchActive)
                {
                    Headbob(movementCounter, 0.04f);
                    movementCounter += Time.deltaTime + 0.08f;
                }
                else
                {
                    Headbob(movementCounter, 0.03f);
                    movementCounter += Time.deltaTime + 0.04f;
                }

                // Resets the phase so the float does not grow without bound.
                if (movementCounter > Mathf.PI * 200000)
                    movementCounter = 0;

                weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, targetWeaponBob, Time.deltaTime * 4f);
            }
            else
            {
                // Airborne or sliding, the weapon drops the bob and eases to its offset at twice
                // the grounded rate.
                targetWeaponBob = weaponCurPos;

                weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, targetWeaponBob, Time.deltaTime * 8f);
            }

            // Counts down only after the slide code has run, so a slide can start once the value
            // reaches zero.
            if (slideCurCD > 0) {
                slideCurCD -= Time.deltaTime;
            }
        }
        
        /// <summary>
        /// x follows cos(z) and y follows sin(2z), giving a figure-eight path around weaponCurPos;
        /// while aiming it is scaled by the gun's ADSSway.
        /// </summary>
        private void Headbob(float z, float Intensity)
        {
            float swayMod = 1f;
            if (isAiming)
                swayMod = weapon.currentGunData.ADSSway;

            targetWeaponBob = weaponCurPos + new Vector3(Mathf.Cos(z) * Intensity, Mathf.Sin(z * 2) * Intensity, 0) * swayMod;
        }

        void UIUpdateHPBar(float hp)
        {
            // For example, 75 of 100 HP targets an x-scale of 0.75, reached gradually through the
            // lerp.
            float prog = hp / maxHP;
            UI_HPBar.localScale = Vector3.Lerp(UI_HPBar.localScale, new Vector3(prog, 1, 1), Time.deltaTime * 4f);
        }

        /// <summary>
        /// Only the owning client changes health, so damage sent to all clients is applied once. At
        /// zero or below, Manager spawns a new player and this networked object is destroyed for
        /// everyone.
        /// </summary>
        public void TakeDamage(float pDmg)
        {
            if (photonView.IsMine)
            {
                curHP = curHP - pDmg;

                if (curHP <= 0)
                {
                    manager.Spawn();
                    PhotonNetwork.Destroy(gameObject);
                }
            }
        }

        public bool CurrentlySprinting()
        {
            return isSprinting;
        }

        /// <summary>
        /// Speed over 10, floored at 0.4, times 0.85 when crouched. For example, curSpeed 3 gives
        /// 0.4 (0.34 crouched) and curSpeed 8 gives 0.8. Weapon.Shoot uses it to scale
        /// single-bullet spread.
        /// </summary>
        public float GetBloomMod() {
            float mod = curSpeed / 10f;
            if (mod < 0.4f) {
                mod = 0.4f;
            }
            if (crouchActive) {
                mod *= 0.85f;
            }
            return mod;
        }

        /// <summary>
        /// Sent as an RPC to all clients so every copy shows the same collider.
        /// </summary>
        [PunRPC]
        public void SetCrouch(bool curCrouch) {
            standColl.SetActive(!curCrouch);
            crouchColl.SetActive(curCrouch);
        }

        public void RefreshMPState()
        {
            // Yaw is saved first because the slerp below targets a rotation with pitch only.
            float yaw = weaponParent.localEulerAngles.y;

            Quaternion targetRot = Quaternion.identity * Quaternion.AngleAxis(aimAngle, Vector3.right);
            // Eases the world rotation toward pure pitch aimAngle about the x axis; the saved
            // local yaw is then put back.
            weaponParent.rotation = Quaternion.Slerp(weaponParent.rotation, targetRot, Time.deltaTime * 8f);
            
            Vector3 realAngle = weaponParent.localEulerAngles;
            realAngle.y = yaw;
            weaponParent.localEulerAngles = realAngle;
        }

        /// <summary>
        /// Sets the layer on the object and, depth-first, on all of its descendants.
        /// </summary>
        private void ChangeLayerRecursively(Transform pTrans, int targetLayer)
        {
            pTrans.gameObject.layer = targetLayer;
            foreach (Transform child in pTrans)
                ChangeLayerRecursively(child, targetLayer);
        }
    }
}
