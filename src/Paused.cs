/*
 * Flips a pause flag shared by every instance and shows or hides the menu to match.
 */
using UnityEngine;

namespace Com.PritaNix.Shooter01
{
    public class Paused : MonoBehaviour
    {
        public static bool pauseState = false;
        public GameObject pauseMenu;

        public void TogglePause()
        {
            pauseState = !pauseState;
            pauseMenu.SetActive(pauseState);
        }
    }
}
