/*
 * Spawns this client's own player, by the prefab's name, at the spawn point once the object
 * starts.
 */
using UnityEngine;
using Photon.Pun;

namespace Com.PritaNix.Shooter01
{
    public class Manager : MonoBehaviour
    {
        public GameObject playerPrefab;
        public Transform spawnPoint;

        // Start is called before the first frame update
        void Start()
        {
            Spawn();
        }

        public void Spawn()
        {
            PhotonNetwork.Instantiate(playerPrefab.name, spawnPoint.position, spawnPoint.rotation);
        }
    }
}
