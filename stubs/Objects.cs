// Stand-in for the Unity engine, written from its callers in src/, example/ and tests/: objects, components and
// the frame loop that the host runs. No rendering, no collision detection, no sound output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // A destroyed object compares equal to null and tests false, as the engine's objects do.
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// In this stub destruction is immediate and no OnDestroy is called, unlike Unity, which
        /// defers destruction to the end of the frame and calls OnDestroy on scripts.
        /// </summary>
        public static void Destroy(Object obj) {
            if (obj is GameObject go) {
                foreach (Transform child in go.transform.children.ToArray()) {
                    Destroy(child.gameObject);
                }
                go.components.ForEach(c => c.destroyed = true);
                go.transform.parent?.children.Remove(go.transform);
                GameObject.all.Remove(go);
            } else if (obj is Component c) {
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>
        /// This stub casts to GameObject, so passing a component throws InvalidCastException,
        /// unlike Unity, which accepts a component and keeps its GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).kept = true;
    }

    public class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        internal bool kept;
        public Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name = "New Game Object") {
            this.name = name;
            all.Add(this);
            transform = AddComponent<Transform>();
        }

        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// This stub only flips the flag and sends no OnEnable or OnDisable, unlike Unity. A
        /// pending script on a newly activated object gets its Awake only at the next Awaken.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour) {
                Engine.pending.Add(behaviour);
            }
            return component;
        }

        // How the host delivers OnMouseEnter, OnTriggerEnter and the like: the method is called on every script.
        public void SendMessage(string methodName, object value = null) {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray()) {
                behaviour.Call(methodName, value);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() {
            T found = GetComponent<T>();
            foreach (Transform child in transform.children) {
                if (found == null && child.gameObject.activeInHierarchy) {
                    found = child.GetComponentInChildren<T>();
                }
            }
            return found;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        // 0 made, 1 awake, 2 started.
        internal int state;

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Engine.repeats.Add(new Engine.Repeat { behaviour = this, method = methodName, next = Time.time + time, rate = repeatRate });

        internal void Call(string method, object value = null) {
            MethodInfo info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            info?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, info.GetParameters().Length == 0 ? null : new[] { value }, null);
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        private Vector3 localPosition;
        private Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public Vector3 position {
            get => parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition;
            set => localPosition = parentTransform == null ? value : parentTransform.rotation.Inverse() * (value - parentTransform.position);
        }

        public Quaternion rotation {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : parentTransform.rotation.Inverse() * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        // The child keeps its place in the world, as the engine's default does.
        public void SetParent(Transform newParent) {
            Vector3 keptPosition = position;
            Quaternion keptRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            position = keptPosition;
            rotation = keptRotation;
        }

        /// <summary>
        /// This stub matches only a direct child's exact name, with no '/' paths, unlike Unity's
        /// Transform.Find.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);
    }

    /// <summary>
    /// The host's handle on the stand-in: one call of RunFrame is one frame of the engine.
    /// </summary>
    public static class Engine
    {
        internal class Repeat { public MonoBehaviour behaviour; public string method; public float next, rate; }

        internal static List<MonoBehaviour> pending = new List<MonoBehaviour>();
        internal static List<Repeat> repeats = new List<Repeat>();

        /// <summary>
        /// This stub never calls FixedUpdate or LateUpdate, and it moves bodies after Update,
        /// unlike Unity, which runs physics before Update.
        /// </summary>
        public static void RunFrame(float deltaTime) {
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Awaken();
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours) {
                if (behaviour.state == 1 && Runs(behaviour)) {
                    behaviour.state = 2;
                    behaviour.Call("Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours) {
                if (behaviour.state == 2 && Runs(behaviour)) {
                    behaviour.Call("Update");
                }
            }
            foreach (Repeat repeat in repeats.ToArray()) {
                if (!repeat.behaviour) {
                    repeats.Remove(repeat);
                } else if (Time.time >= repeat.next) {
                    repeat.next += repeat.rate;
                    repeat.behaviour.Call(repeat.method);
                }
            }
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>()) {
                if (!body.isKinematic) {
                    body.position += body.velocity * Time.deltaTime;
                }
            }
            Input.keysDown.Clear();
        }

        static bool Runs(MonoBehaviour behaviour) => behaviour && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        // Awake comes once the scene's fields are set: at the end of a scene load, or at the next frame.
        internal static void Awaken() {
            foreach (MonoBehaviour behaviour in pending.ToArray()) {
                if (!behaviour || behaviour.gameObject.activeInHierarchy) {
                    pending.Remove(behaviour);
                    if (behaviour) {
                        behaviour.state = 1;
                        behaviour.Call("Awake");
                    }
                }
            }
        }
    }
}
