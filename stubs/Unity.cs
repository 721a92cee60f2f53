// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): not Unity, only the members that
// Shooter01's scripts and its example call, written for this project. Engine.Frame plays Unity's
// player loop; colliders are boxes that don't turn; transforms leave scale out of positions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Num = System.Numerics;
#pragma warning disable 660, 661

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float magnitude => V.Length();
        public void Normalize() => this = magnitude > 1e-5f ? this / magnitude : zero;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
        public static Vector3 operator -(Vector3 a) => a * -1;
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static Vector3 operator *(float f, Vector3 a) => a * f;
        public static Vector3 operator /(Vector3 a, float f) => a * (1 / f);
        internal Num.Vector3 V => new Num.Vector3(x, y, z);
        internal static Vector3 From(Num.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        internal Num.Quaternion q;
        Quaternion(Num.Quaternion q) { this.q = q; }
        public static Quaternion identity => new Quaternion(Num.Quaternion.Identity);
        public static Quaternion AngleAxis(float angle, Vector3 axis) => new Quaternion(Num.Quaternion.CreateFromAxisAngle(Num.Vector3.Normalize(axis.V), angle * Mathf.Deg2Rad));
        // Unity turns about z, then x, then y
        public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        public Vector3 eulerAngles
        {
            get
            {
                float x = q.X, y = q.Y, z = q.Z, w = q.W;
                var e = new Vector3(MathF.Asin(Math.Clamp(-2 * (y * z - w * x), -1, 1)), MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y)), MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))) * Mathf.Rad2Deg;
                return new Vector3((e.x + 360) % 360, (e.y + 360) % 360, (e.z + 360) % 360);
            }
        }
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => new Quaternion(Num.Quaternion.Lerp(a.q, b.q, Mathf.Clamp01(t)));
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => new Quaternion(Num.Quaternion.Slerp(a.q, b.q, Mathf.Clamp01(t)));
        public static Quaternion Inverse(Quaternion a) => new Quaternion(Num.Quaternion.Inverse(a.q));
        public static Quaternion LookRotation(Vector3 forward)
        {
            var f = Num.Vector3.Normalize(forward.V);
            var r = Num.Vector3.Cross(Num.Vector3.UnitY, f);
            r = r.LengthSquared() < 1e-8f ? Num.Vector3.UnitX : Num.Vector3.Normalize(r);
            var u = Num.Vector3.Cross(f, r);
            return new Quaternion(Num.Quaternion.CreateFromRotationMatrix(new Num.Matrix4x4(r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1)));
        }
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);
        public static Vector3 operator *(Quaternion a, Vector3 v) => Vector3.From(Num.Vector3.Transform(v.V, a.q));
    }

    public static class Mathf
    {
        public const float PI = MathF.PI, Deg2Rad = PI / 180, Rad2Deg = 180 / PI;
        public static float Clamp01(float t) => Math.Clamp(t, 0, 1);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Sin(float a) => MathF.Sin(a);
        public static float Cos(float a) => MathF.Cos(a);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
        public static Color Lerp(Color x, Color y, float t) => new Color(Mathf.Lerp(x.r, y.r, t), Mathf.Lerp(x.g, y.g, t), Mathf.Lerp(x.b, y.b, t), Mathf.Lerp(x.a, y.a, t));
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 seconds for every frame, whereas Unity measures deltaTime and it varies
        /// from frame to frame.
        /// </summary>
        public const float deltaTime = 0.02f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// Only these keys exist, numbered from 0 in this order, unlike Unity's KeyCode values.
    /// </summary>
    public enum KeyCode { W, A, S, D, LeftShift, RightShift, Space, C, RightAlt, X, K, R, Z, Alpha1, Alpha2, Alpha3, Escape, Mouse0, Mouse1 }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), last = new HashSet<KeyCode>();
        static float mouseX, mouseY;
        internal static void Set(IEnumerable<KeyCode> keys, float mx, float my)
        {
            last = held;
            held = new HashSet<KeyCode>(keys);
            mouseX = mx;
            mouseY = my;
        }
        public static bool GetKey(KeyCode k) => held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => held.Contains(k) && !last.Contains(k);
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
        static float Axis(KeyCode plus, KeyCode minus) => (GetKey(plus) ? 1 : 0) - (GetKey(minus) ? 1 : 0);
        /// <summary>
        /// Any axis name other than Horizontal reads W and S, whereas Unity reads each named axis
        /// from its input settings.
        /// </summary>
        public static float GetAxisRaw(string axis) => axis == "Horizontal" ? Axis(KeyCode.D, KeyCode.A) : Axis(KeyCode.W, KeyCode.S);
        /// <summary>
        /// Any name other than Mouse X gives the mouse y value, whereas Unity throws for an axis it
        /// has not set up.
        /// </summary>
        public static float GetAxis(string axis) => axis == "Mouse X" ? mouseX : mouseY;
    }

    public class HideInInspector : Attribute { }

    public class Object
    {
        public string name;
        internal bool destroyed;
        static bool Alive(Object o) => !(o is null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        // as in Unity, a destroyed object equals null
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!Alive(a) && !Alive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        internal Object Copy() => (Object)MemberwiseClone();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            // Only a GameObject can be cloned here, because any other original makes the cast null
            // and the call throws. Unity instead clones a component's whole object and returns
            // that copy's component.
            GameObject clone = (original as GameObject).Clone(map);
            clone.name += "(Clone)";
            // references inside the prefab point at the clone's own parts
            foreach (Component c in map.Values.OfType<Component>().Where(c => !(c is Transform)))
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object v = f.GetValue(c);
                        if (v is Object o && map.TryGetValue(o, out Object mine))
                            f.SetValue(c, mine);
                        else if (v is Object[] list)
                        {
                            var copy = (Object[])list.Clone();
                            for (int i = 0; i < copy.Length; i++)
                                if (copy[i] is Object k && map.TryGetValue(k, out mine)) copy[i] = mine;
                            f.SetValue(c, copy);
                        }
                    }
            clone.transform.SetParent(parent);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return clone as T;
        }

        public static void Destroy(Object obj, float t = 0f) => Engine.doomed.Add((obj, Time.time + t));

        public static T[] FindObjectsOfType<T>() => Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        /// <summary>
        /// Only flips the flag, whereas Unity also calls OnEnable or OnDisable on the behaviours
        /// affected.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Awake is not called here, unlike Unity, which calls it as the component is added to an
        /// active object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        // Finds an active object by name, then the rest of a path "A/B/C" below it
        public static GameObject Find(string path)
        {
            string[] parts = path.Split('/', 2);
            foreach (GameObject g in Engine.objects.Where(g => g.name == parts[0] && g.activeInHierarchy))
            {
                Transform t = parts.Length > 1 ? g.transform.Find(parts[1]) : g.transform;
                if (t && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        internal GameObject Clone(Dictionary<Object, Object> map)
        {
            var c = new GameObject(name) { tag = tag, layer = layer, activeSelf = activeSelf };
            map[this] = c;
            map[transform] = c.transform;
            c.transform.localPosition = transform.localPosition;
            c.transform.localRotation = transform.localRotation;
            c.transform.localScale = transform.localScale;
            foreach (Component k in components.Where(k => !(k is Transform)))
            {
                var n = (Component)k.Copy();
                n.gameObject = c;
                c.components.Add(n);
                map[k] = n;
            }
            foreach (Transform child in transform)
                child.gameObject.Clone(map).transform.SetParent(c.transform, false);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        public Transform parent { get; private set; }
        readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position
        {
            get => parent ? parent.position + parent.rotation * localPosition : localPosition;
            set => localPosition = parent ? Quaternion.Inverse(parent.rotation) * (value - parent.position) : value;
        }
        public Quaternion rotation
        {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }
        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value.x, value.y, value.z);
        }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public Transform root => parent ? parent.root : this;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public void Rotate(float x, float y, float z) => localRotation = localRotation * Quaternion.Euler(x, y, z);
        public void LookAt(Vector3 target) => rotation = Quaternion.LookRotation(target - position);

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string n in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.gameObject.name == n)) is null) return null;
            return t;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);
        public void StopAllCoroutines() => Engine.routines.RemoveAll(r => r.owner == this);
    }

    public class ScriptableObject : Object { }

    public class WaitForSeconds
    {
        public readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        // the enabled camera tagged "MainCamera"
        public static Camera main => Engine.objects.Where(g => g.tag == "MainCamera" && g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c && c.enabled);
    }

    public class Animator : Behaviour
    {
        public string state;
        /// <summary>
        /// Records the state name only, so nothing is animated, unlike Unity.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) => state = stateName;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1, volume = 1;
        public List<AudioClip> played = new List<AudioClip>();
        /// <summary>
        /// Records the clip in a fresh list instead of playing it, so pitch and volume change
        /// nothing.
        /// </summary>
        public void PlayOneShot(AudioClip c) => played = new List<AudioClip>(played) { c };
    }

    public class Collider : Component { }

    // An axis-aligned box of size around its object's position (plus center)
    public class BoxCollider : Collider
    {
        public Vector3 center, size = new Vector3(1, 1, 1);
        internal Vector3 min => transform.position + center - size * 0.5f;
        internal Vector3 max => transform.position + center + size * 0.5f;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public Collider collider;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1;
        Vector3 force;
        public void AddForce(Vector3 f) => force += f;

        /// <summary>
        /// Stops the body only on box tops it falls onto. Unlike Unity, sides and undersides do not
        /// block it, and it never turns.
        /// </summary>
        internal void Step(float dt)
        {
            velocity += (force / mass + Physics.gravity) * dt;
            force = Vector3.zero;
            Vector3 p = transform.position, next = p + velocity * dt;
            BoxCollider[] all = Physics.Colliders().ToArray();
            float foot = all.Where(c => c.transform.root == transform).Select(c => c.min.y).DefaultIfEmpty(p.y).Min();
            // comes to rest on the highest collider top that it reaches this step
            foreach (BoxCollider c in all.Where(c => c.transform.root != transform))
            {
                Vector3 lo = c.min, hi = c.max;
                if (next.x >= lo.x && next.x <= hi.x && next.z >= lo.z && next.z <= hi.z && hi.y <= foot + 1e-3f && hi.y >= foot + next.y - p.y)
                {
                    next.y = p.y + hi.y - foot;
                    velocity.y = 0;
                }
            }
            transform.position = next;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        internal static IEnumerable<BoxCollider> Colliders() => Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<BoxCollider>());

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask);

        // Nearest box in the mask along the ray, leaving out the one the ray starts inside
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            direction.Normalize();
            float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
            foreach (BoxCollider c in Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0).ToList())
            {
                float[] lo = { c.min.x, c.min.y, c.min.z }, hi = { c.max.x, c.max.y, c.max.z }, n = new float[3];
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    if (d[i] == 0)
                    {
                        if (o[i] < lo[i] || o[i] > hi[i]) exit = -1;
                        continue;
                    }
                    float a = (lo[i] - o[i]) / d[i], b = (hi[i] - o[i]) / d[i];
                    if (Math.Min(a, b) > enter)
                    {
                        enter = Math.Min(a, b);
                        n = new float[3];
                        n[i] = -Math.Sign(d[i]);
                    }
                    exit = Math.Min(exit, Math.Max(a, b));
                }
                if (enter >= 0 && enter <= exit && enter <= maxDistance)
                {
                    maxDistance = enter;
                    hitInfo = new RaycastHit { point = origin + direction * enter, normal = new Vector3(n[0], n[1], n[2]), collider = c };
                }
            }
            return hitInfo.collider;
        }
    }

    // The host's side of Unity: the scene's objects and the frame loop
    public static class Engine
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float wake;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Routine> routines = new List<Routine>();
        internal static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        // Empties the scene, as loading a new one does
        public static void Clear()
        {
            objects.Clear();
            routines.Clear();
            doomed.Clear();
            started.Clear();
            Input.Set(new KeyCode[0], 0, 0);
            Time.time = 0;
            Time.frameCount = 0;
        }

        internal static void StartRoutine(MonoBehaviour owner, IEnumerator body)
        {
            var r = new Routine { owner = owner, body = body };
            if (Resume(r)) routines.Add(r);
        }

        static bool Resume(Routine r)
        {
            if (!r.body.MoveNext()) return false;
            r.wake = Time.time + (r.body.Current is WaitForSeconds w ? w.seconds : Time.deltaTime);
            return true;
        }

        static List<MonoBehaviour> Live() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        static void Call(MonoBehaviour b, string method) => b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);

        static void Each(string method)
        {
            foreach (MonoBehaviour b in Live().Where(started.Contains))
                if (b && b.gameObject.activeInHierarchy && b.enabled) Call(b, method);
        }

        // One frame: Start, FixedUpdate, physics, Update, coroutines, then the destroys that are due
        public static void Frame(IEnumerable<KeyCode> held, float mouseX, float mouseY)
        {
            Input.Set(held, mouseX, mouseY);
            Time.frameCount++;
            Time.time += Time.deltaTime;
            List<MonoBehaviour> fresh;
            // Start runs on the frame a behaviour first becomes live, and the loop repeats so that
            // objects made during a Start also start. Awake, OnEnable and LateUpdate are never
            // called, unlike Unity.
            while ((fresh = Live().Where(started.Add).ToList()).Count > 0)
                foreach (MonoBehaviour b in fresh) Call(b, "Start");
            Each("FixedUpdate");
            foreach (Rigidbody rb in objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).ToList())
                rb.Step(Time.deltaTime);
            Each("Update");
            foreach (Routine r in routines.ToList())
                if (!r.owner || !r.owner.gameObject.activeInHierarchy || (Time.time >= r.wake - 1e-4f && !Resume(r)))
                    routines.Remove(r);
            foreach (var d in doomed.Where(d => Time.time >= d.at - 1e-4f).ToList())
            {
                doomed.Remove(d);
                Kill(d.obj);
            }
        }

        /// <summary>
        /// OnDestroy is not called on the destroyed behaviours, unlike Unity.
        /// </summary>
        static void Kill(Object o)
        {
            if (o is GameObject g)
            {
                g.transform.SetParent(null);
                foreach (Transform child in g.transform) Kill(child.gameObject);
                g.components.ForEach(c => c.destroyed = true);
                objects.Remove(g);
            }
            o.destroyed = true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }

    public class Image : Behaviour
    {
        public Color color = Color.white;
    }
}
