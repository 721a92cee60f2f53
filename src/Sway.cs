/*
 * Tilts the object it sits on in response to mouse movement. Each frame the target is the starting
 * local rotation, turned by the mouse deltas times swayMod, and the rotation eases toward it at
 * swaySpeed.
 */
using UnityEngine;

namespace Com.PritaNix.Shooter01
{
    public class Sway : MonoBehaviour
    {
        public float swayMod;
        public float swaySpeed;
        /// <summary>
        /// Set by Weapon.Equip. Copies owned by others get zero input, so they settle at their
        /// starting rotation.
        /// </summary>
        public bool isMine;
        private Quaternion origin;

        private void Start()
        {
            origin = transform.localRotation;
        }

        private void Update()
        {
            // While paused the rotation simply holds.
            if (Paused.pauseState) return;
            ActiveSway();
        }

        private void ActiveSway()
        {
            float xAxis = Input.GetAxis("Mouse X");
            float yAxis = Input.GetAxis("Mouse Y");
            if (!isMine)
            {
                xAxis = 0;
                yAxis = 0;
            }
            Quaternion xDelta = Quaternion.AngleAxis(swayMod * xAxis, -Vector3.up);
            Quaternion yDelta = Quaternion.AngleAxis(swayMod * yAxis, Vector3.right);

            Quaternion targetRot = origin * xDelta * yDelta;
            transform.localRotation = Quaternion.Lerp(transform.localRotation, targetRot, Time.deltaTime * swaySpeed);
        }
    }
}
