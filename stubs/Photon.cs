// Stand-in for Photon PUN (Photon.Pun, Photon.Realtime, ExitGames.Client.Photon): not Photon, only
// what Shooter01 calls, written for this project. This client is alone in a room with no server:
// an RPC runs on this copy of the view and is written to the console as sent to the other clients.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All }

    public class PunRPC : Attribute { }

    public struct PhotonMessageInfo { }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public class PhotonStream
    {
        readonly Queue<object> data;
        public bool IsWriting { get; }
        public PhotonStream(bool writing, IEnumerable<object> received)
        {
            IsWriting = writing;
            data = new Queue<object>(received ?? new object[0]);
        }
        public void SendNext(object value) => data.Enqueue(value);
        public object ReceiveNext() => data.Dequeue();
        internal object[] ToArray() => data.ToArray();
    }

    public class PhotonView : MonoBehaviour
    {
        public bool IsMine;
        public Component[] ObservedComponents;
        // what this copy's owner wrote last frame, and what the owner of another client's copy sent it
        public object[] sent, received;

        void Update()
        {
            if (!IsMine && received == null) return;
            var stream = new PhotonStream(IsMine, received);
            foreach (IPunObservable o in ObservedComponents) o.OnPhotonSerializeView(stream, new PhotonMessageInfo());
            if (IsMine) sent = stream.ToArray(); else received = null;
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            Console.WriteLine($"[Photon] RPC {methodName}({string.Join(", ", parameters)}) to {target} on {(IsMine ? "this" : "another")} client's {gameObject.name}: sent to the other clients");
            foreach (Component c in gameObject.components.ToList())
                foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.Name == methodName && m.IsDefined(typeof(PunRPC)))
                        m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, parameters, null);
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun { }

    public static class PhotonNetwork
    {
        // stands in for the prefabs that Photon loads by name
        public static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
        {
            var g = UnityEngine.Object.Instantiate(prefabs[prefabName], position, rotation);
            g.GetPhotonView().IsMine = true;
            return g;
        }

        public static void Destroy(GameObject g) => UnityEngine.Object.Destroy(g);
    }

    public static class GameObjectExtensions
    {
        public static PhotonView GetPhotonView(this GameObject g) => g.GetComponent<PhotonView>();
    }
}

namespace Photon.Realtime
{
    // only the namespace is used by the scripts
    public class Room { }
}

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }
}
