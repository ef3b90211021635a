// Stand-in for the Unity engine, the host program: only the plain members that the game's scripts, the
// example and the tests call. It renders nothing. What the engine does by itself (frames, clicks, scenes of
// the build settings, prefabs, the list of the scene's objects) sits in the static class Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine {
    public struct Vector2 {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        /// <summary>
        /// Equality is exact here, unlike Unity, whose Vector2 == counts vectors within about 1e-5
        /// of each other as equal.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) {
            t = Math.Clamp(t, 0, 1);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    /// <summary>A rotation kept as its Euler angles.</summary>
    public struct Quaternion {
        public Vector3 eulerAngles;
    }

    public struct Color {
        public float r, g, b, a;
        public static Color red => new Color { r = 1, a = 1 };
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public enum HideFlags { None, HideInHierarchy }

    public class Object {
        public HideFlags hideFlags;
        internal bool destroyed;
        internal virtual bool Alive => !destroyed;

        // A destroyed object equals null, as in the engine.
        public static bool operator ==(Object a, Object b) => a is null || b is null ? (a ?? b) is null || !(a ?? b).Alive : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        /// <summary>
        /// worldPositionStays is ignored: the copy keeps the original's local position under the
        /// new parent, which Unity does only when it is false.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Engine.Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Engine.Clone(original, null, position, rotation);
        public static void Destroy(Object obj) => Engine.doomed.Add(obj);
        /// <summary>
        /// Only a GameObject may be passed here, since a component fails the cast; Unity accepts a
        /// component and keeps its GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).kept = true;
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal override bool Alive => !destroyed && gameObject.Alive;
    }

    public class Transform : Component {
        internal Transform parent;
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 eulerAngles;
        public Vector3 position {
            // Only the parent's position is added. Unity also applies the parent's rotation and
            // scale, so a turned or scaled parent gives other world positions here.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }
        public Quaternion rotation {
            get => new Quaternion { eulerAngles = eulerAngles };
            set => eulerAngles = value.eulerAngles;
        }
        public Vector3 forward {
            get {
                double x = eulerAngles.x * Math.PI / 180, y = eulerAngles.y * Math.PI / 180;
                return new Vector3((float)(Math.Cos(x) * Math.Sin(y)), (float)-Math.Sin(x), (float)(Math.Cos(x) * Math.Cos(y)));
            }
        }
    }

    public class MonoBehaviour : Component {
        internal bool started;
        internal List<(IEnumerator routine, int frame)> routines = new List<(IEnumerator, int)>();

        /// <summary>Runs the routine to its first yield at once; each yield resumes it the next frame.</summary>
        public void StartCoroutine(IEnumerator routine) {
            if (routine.MoveNext()) {
                routines.Add((routine, Engine.frame));
            }
        }
    }

    public class GameObject : Object {
        public string name;
        internal bool kept;
        internal List<Component> components = new List<Component>();
        public Transform transform => (Transform)components[0];

        public GameObject(string name) {
            this.name = name;
            AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new() {
            var component = new T { gameObject = this };
            components.Add(component);
            if (!Engine.loading && Engine.objects.Contains(this)) {
                Engine.Call(component, "Awake");
            }
            return component;
        }

        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name);
    }

    public static class Time {
        /// <summary>
        /// Each frame lasts exactly 1/60 s here, so runs repeat exactly; in Unity this is the
        /// measured length of the last frame.
        /// </summary>
        public static float deltaTime => 1f / 60;
    }

    public static class Input {
        public static bool GetMouseButtonDown(int button) => button == Engine.button;
    }

    public static class Random {
        static readonly System.Random random = new System.Random();
        /// <summary>
        /// NextDouble stays below 1, so this never returns maxInclusive, which Unity's float Range
        /// can.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// LogError writes the same plain line as Log, while Unity marks it as an error in its log.
        /// </summary>
        public static void LogError(object message) => Console.WriteLine(message);
    }

    public static class Gizmos {
        public static Color color;
        public static void DrawSphere(Vector3 center, float radius) =>
            Engine.drawn?.AppendLine(string.Format(CultureInfo.InvariantCulture, "gizmo sphere {0} at {1} radius {2}", color, center, radius));
    }

    /// <summary>What the engine does by itself: scenes, frames, clicks, prefabs and the list of the scene's objects.</summary>
    public static class Engine {
        public static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> doomed = new List<Object>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string nextScene;
        internal static bool loading;
        internal static int frame, button = -1;
        internal static StringBuilder drawn;
        static Vector2 point;
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Adds a scene to the build settings; build makes its objects and sets their fields.</summary>
        public static void AddScene(string name, Action build) => scenes[name] = build;

        /// <summary>An asset: outside the scene, never woken, updated, found or clicked.</summary>
        public static GameObject Prefab(string name) {
            var prefab = new GameObject(name);
            objects.Remove(prefab);
            return prefab;
        }

        public static void Run(float seconds) {
            for (int i = 0; i < Math.Round(seconds * 60); i++) {
                Frame();
            }
        }

        public static void Click(float x, float y, int button = 0) {
            point = new Vector2(x, y);
            Engine.button = button;
            Frame();
        }

        public static void Frame() {
            if (nextScene != null) {
                Load();
            }
            foreach (var script in Scripts().Where(s => !s.started)) {
                script.started = true;
                Call(script, "Start");
            }
            // Unlike Unity, which raycasts against colliders, a click hits the first scene object
            // within half a unit of the point on x and y that has OnMouseOver or OnMouseDown.
            // OnMouseOver then fires only on a click frame, not on every frame the pointer rests
            // there.
            var hit = button < 0 ? null : objects.FirstOrDefault(o => Math.Abs(o.transform.position.x - point.x) <= 0.5f && Math.Abs(o.transform.position.y - point.y) <= 0.5f
                && o.components.Any(c => Method(c, "OnMouseOver") != null || Method(c, "OnMouseDown") != null));
            if (hit != null) {
                foreach (var component in hit.components.ToList()) {
                    if (button == 0) {
                        Call(component, "OnMouseDown");
                    }
                    Call(component, "OnMouseOver");
                }
            }
            foreach (var script in Scripts().Where(s => s.started)) {
                Call(script, "Update");
            }
            foreach (var script in Scripts()) {
                foreach (var entry in script.routines.ToList()) {
                    if (entry.frame < frame && !entry.routine.MoveNext()) {
                        script.routines.Remove(entry);
                    }
                }
            }
            foreach (var obj in doomed) {
                obj.destroyed = true;
                if (obj is GameObject gameObject) {
                    Remove(gameObject);
                }
            }
            doomed.Clear();
            button = -1;
            frame++;
        }

        /// <summary>Each scene object a line, then the gizmos that the selected objects draw.</summary>
        public static string Show() {
            drawn = new StringBuilder();
            foreach (var o in objects.Where(o => o.hideFlags == HideFlags.None)) {
                var t = o.transform;
                drawn.AppendLine($"{o.name} {t.position} {t.eulerAngles} {t.localScale} {o.GetComponent<UI.Text>()?.text}".TrimEnd());
            }
            foreach (var component in objects.SelectMany(o => o.components).ToList()) {
                Call(component, "OnDrawGizmosSelected");
            }
            var shown = drawn.ToString();
            drawn = null;
            return shown;
        }

        static List<MonoBehaviour> Scripts() => objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();

        static MethodInfo Method(object target, string name) => target.GetType().GetMethod(name, AnyInstance);

        internal static void Call(object target, string name) =>
            Method(target, name)?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);

        static void Remove(GameObject gameObject) {
            objects.Remove(gameObject);
            foreach (var script in gameObject.components.OfType<MonoBehaviour>()) {
                script.routines.Clear();
            }
        }

        /// <summary>Replaces every scene object but the kept ones, then wakes the new scene once it is built.</summary>
        static void Load() {
            foreach (var o in objects.Where(o => !o.kept).ToList()) {
                o.destroyed = true;
                Remove(o);
            }
            var before = objects.ToList();
            loading = true;
            scenes[nextScene]();
            loading = false;
            nextScene = null;
            foreach (var component in objects.Except(before).SelectMany(o => o.components).ToList()) {
                Call(component, "Awake");
            }
        }

        /// <summary>Copies the object with each component and its serialized public fields, and wakes the copy.</summary>
        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object {
            if (original == null) {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copy = new GameObject(source.name + "(Clone)");
            copy.transform.parent = parent;
            copy.transform.localPosition = position ?? source.transform.localPosition;
            copy.transform.rotation = rotation ?? source.transform.rotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var component in source.components.Skip(1)) {
                var clone = (Component)Activator.CreateInstance(component.GetType());
                clone.gameObject = copy;
                // Only public fields are copied, by value as they stand, so a field pointing at
                // the original or its components still points there in the copy. Unity also copies
                // [SerializeField] private fields and redirects such references to the copy.
                foreach (var field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => (f.Attributes & FieldAttributes.NotSerialized) == 0)) {
                    field.SetValue(clone, field.GetValue(component));
                }
                copy.components.Add(clone);
            }
            foreach (var component in copy.components.ToList()) {
                Call(component, "Awake");
            }
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.components[source.components.IndexOf((Component)(Object)original)];
        }
    }
}

namespace UnityEngine.UI {
    public class Text : Component {
        public string text;
    }
}

namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        /// <summary>Loads the scene from the next frame; a name not in the build settings loads nothing.</summary>
        public static void LoadScene(string sceneName) {
            if (Engine.scenes.ContainsKey(sceneName)) {
                Engine.nextScene = sceneName;
            } else {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
            }
        }
    }
}
