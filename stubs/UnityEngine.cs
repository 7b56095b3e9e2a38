// Stand-in for the Unity engine (namespace UnityEngine): objects, components, the frame loop,
// coroutines, input, time, prefs and JSON, with only the members the game's scripts call.
// Engine.Step is the player's entry to the frame loop (stubs/Player).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        public string name;
        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            if (an || bn) return an == bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static void Destroy(Object obj) { if (obj != null) Engine.destroy_queue.Add(obj); }
        public static void DestroyObject(Object obj) { Destroy(obj); }
        public static void DontDestroyOnLoad(Object obj) { ((obj as Component)?.gameObject ?? (GameObject)obj).kept = true; }

        public static Object[] FindObjectsOfType(Type type)
        {
            if (type == typeof(GameObject)) return Engine.objects.Where(g => g.activeInHierarchy).ToArray();
            return Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            // Only a GameObject can be copied: for a component, source is null and the copy
            // throws, whereas Unity clones the component's object and returns the matching
            // component.
            var source = original as GameObject;
            var map = new Dictionary<object, object>();
            GameObject copy = Engine.Copy(source, map);
            copy.name = source.name + "(Clone)";
            Engine.Awaken(copy);
            return (T)map[original];
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Position and rotation are dropped here; Unity places the copy at them.
            return Instantiate(original);
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool kept;
        public bool activeSelf = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here, where Unity gives a new GameObject a plain
            // Transform.
            Attach(new RectTransform());
            Engine.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeInHierarchy { get { return activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        internal Component Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            return c;
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) Engine.Awaken(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = (T)Attach(new T());
            if (activeInHierarchy) Engine.Awake(c);
            return c;
        }
        public Component AddComponent(Type type)
        {
            Component c = Attach((Component)Activator.CreateInstance(type));
            if (activeInHierarchy) Engine.Awake(c);
            return c;
        }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        /// <summary>As in Unity, an inactive object, the root included, is searched only with includeInactive.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            if (!includeInactive && !activeInHierarchy) return found.ToArray();
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
                found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }

        public static GameObject Find(string name)
        {
            // The name must match exactly; Unity also reads a path such as parent/child, which
            // finds nothing here.
            return Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public new string name { get { return owner.name; } set { owner.name = value; } }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
    }

    public class Transform : Component
    {
        internal Transform parent_;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent { get { return parent_; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        /// <summary>
        /// Also an exact child name only, not the path Unity accepts.
        /// </summary>
        public Transform Find(string name) { return children.FirstOrDefault(c => c.gameObject.name == name); }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            if (parent_ != null) parent_.children.Remove(this);
            parent_ = parent;
            if (parent != null) parent.children.Add(this);
            if (gameObject.activeInHierarchy) Engine.Awaken(gameObject);
        }
        public void SetSiblingIndex(int index)
        {
            parent_.children.Remove(this);
            parent_.children.Insert(index, this);
        }
        /// <summary>
        /// Rotation is not stored, so both overloads do nothing.
        /// </summary>
        public void Rotate(Vector3 axis, float angle) { }
        public void Rotate(Vector3 eulers) { }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(co);
            Engine.StepCoroutine(co);
            return co;
        }
        public void StopAllCoroutines() { Engine.coroutines.RemoveAll(c => c.owner == this); }
    }

    public class YieldInstruction { }
    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float wait_until = -1;
        internal int frame;
    }
    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public class AsyncOperation : YieldInstruction { }

    /// <summary>The frame loop that the Unity player runs; the player in stubs/Player drives it.</summary>
    public static class Engine
    {
        public static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> destroy_queue = new List<Object>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        public static float time;
        static int frame;
        /// <summary>Builds a scene by name; set by the player.</summary>
        public static Action<string> scene_builder;
        /// <summary>Called once a frame; the game server stand-in runs its clock on it.</summary>
        public static Action<float> on_frame;
        internal static string pending_scene;
        static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        public static void Reset()
        {
            objects.Clear(); destroy_queue.Clear(); coroutines.Clear();
            pending_scene = null; time = 0; Input.Clear(); Application.quit = false;
            PlayerPrefs.data = null;
        }

        /// <summary>
        /// Only Awake, Start and Update are ever passed to this method, so OnEnable, OnDisable,
        /// OnDestroy and other Unity messages are never sent.
        /// </summary>
        static void Call(Component c, string method)
        {
            string key = c.GetType().FullName + "." + method;
            MethodInfo m;
            if (!methods.TryGetValue(key, out m))
            {
                for (Type t = c.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.Log("Exception in " + key + ": " + e.InnerException); }
        }

        internal static void Awake(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || mb.awoken) return;
            mb.awoken = true;
            Call(mb, "Awake");
        }

        /// <summary>Wakes every component of an object and its children once they are active.</summary>
        internal static void Awaken(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToList()) Awake(c);
            foreach (Transform child in go.transform.children.ToList()) Awaken(child.gameObject);
        }

        /// <summary>Copies an object with its children and components; references inside the copy point at its own parts.</summary>
        internal static GameObject Copy(GameObject source, Dictionary<object, object> map)
        {
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copy = CopyTree(source, null, map, pairs);
            foreach (var pair in pairs)
                for (Type t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                            f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
            return copy;
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var copy = new GameObject(source.name) { activeSelf = source.activeSelf };
            map[source] = copy;
            copy.transform.parent_ = parent;
            if (parent != null) parent.children.Add(copy.transform);
            foreach (Component c in source.components)
            {
                Component n = c is Transform ? copy.transform : copy.Attach((Component)Activator.CreateInstance(c.GetType()));
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            foreach (Transform child in source.transform.children) CopyTree(child.gameObject, copy.transform, map, pairs);
            return copy;
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            object mapped;
            if (value is Object && map.TryGetValue(value, out mapped)) return mapped;
            var array = value as Array;
            if (array != null && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            return value;
        }

        internal static void StepCoroutine(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext()) { coroutines.Remove(co); return; }
            }
            catch (Exception e) { coroutines.Remove(co); Debug.Log("Exception in coroutine: " + e); return; }
            co.frame = frame;
            // Only WaitForSeconds delays: any other yielded value, a Coroutine or AsyncOperation
            // included, resumes next frame, whereas Unity waits for that coroutine or operation to
            // finish.
            var wait = co.routine.Current as WaitForSeconds;
            co.wait_until = wait != null ? time + wait.seconds : -1;
        }

        /// <summary>One frame: Start, Update, coroutines, then end-of-frame destroys and scene load.</summary>
        public static void Step(float dt)
        {
            Time.deltaTime = dt;
            time += dt;
            frame++;
            foreach (GameObject go in objects.ToList())
                foreach (Component c in go.components.ToList())
                {
                    var mb = c as MonoBehaviour;
                    if (mb == null || !mb.enabled || !go.activeInHierarchy) continue;
                    if (!mb.started) { mb.started = true; Call(mb, "Start"); }
                    if (!go.activeInHierarchy) continue;
                    Call(mb, "Update");
                }
            foreach (Coroutine co in coroutines.ToList())
            {
                if (!coroutines.Contains(co)) continue;
                // Only a destroyed owner ends a coroutine; Unity also stops coroutines when their
                // object is deactivated, which does not happen here.
                if (co.owner.gameObject.destroyed) { coroutines.Remove(co); continue; }
                if (co.frame == frame || co.wait_until > time) continue;
                StepCoroutine(co);
            }
            if (on_frame != null) on_frame(dt);
            Input.EndFrame();
            EndOfFrame();
        }

        static void EndOfFrame()
        {
            foreach (Object o in destroy_queue.ToList())
            {
                // A queued component takes its whole object with it here; Unity's Destroy on a
                // component removes just that component.
                var go = o as GameObject ?? (o as Component)?.gameObject;
                if (go != null) Remove(go);
                else o.destroyed = true;
            }
            destroy_queue.Clear();
            if (pending_scene == null) return;
            string scene = pending_scene;
            pending_scene = null;
            foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.kept).ToList()) Remove(go);
            coroutines.RemoveAll(c => c.owner.gameObject.destroyed);
            scene_builder(scene);
        }

        static void Remove(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            objects.Remove(go);
            foreach (Transform child in go.transform.children.ToList()) Remove(child.gameObject);
            if (go.transform.parent_ != null && !go.transform.parent_.destroyed) go.transform.parent_.children.Remove(go.transform);
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDistanceDelta)
        {
            float dx = target.x - current.x, dy = target.y - current.y;
            float dist = (float)Math.Sqrt(dx * dx + dy * dy);
            if (dist <= maxDistanceDelta || dist == 0) return target;
            return new Vector2(current.x + dx / dist * maxDistanceDelta, current.y + dy / dist * maxDistanceDelta);
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 back { get { return new Vector3(0, 0, -1); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
        public static Vector3 operator -(Vector3 v) { return new Vector3(-v.x, -v.y, -v.z); }
        public static Vector3 operator *(Vector3 v, float f) { return new Vector3(v.x * f, v.y * f, v.z * f); }
    }

    public struct Quaternion
    {
        public static Quaternion identity { get { return new Quaternion(); } }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Bounds
    {
        public Vector3 min, size;
        /// <summary>
        /// Tests x and y only; Unity's Bounds.Contains also tests z.
        /// </summary>
        public bool Contains(Vector3 p) { return p.x >= min.x && p.y >= min.y && p.x <= min.x + size.x && p.y <= min.y + size.y; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color black { get { return new Color(0, 0, 0); } }
        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color red { get { return new Color(1, 0, 0); } }
        public static Color green { get { return new Color(0, 1, 0); } }
        public static Color yellow { get { return new Color(1, 0.92f, 0.016f); } }
        public static Color clear { get { return new Color(0, 0, 0, 0); } }
    }

    public static class ColorUtility
    {
        public static bool TryParseHtmlString(string html, out Color color)
        {
            color = Color.white;
            uint v;
            // Only #RRGGBB is read; Unity also takes #RGB, #RGBA, #RRGGBBAA and color names, all
            // of which return false here.
            if (html == null || html.Length != 7 || html[0] != '#' || !uint.TryParse(html.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out v)) return false;
            color = new Color((v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
            return true;
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public enum KeyCode { Escape }

    /// <summary>Keys and touches come from the player's typed commands.</summary>
    public static class Input
    {
        public static HashSet<KeyCode> keys_down = new HashSet<KeyCode>();
        public static bool touching;
        public static Vector3 mousePosition;
        public static bool GetKeyDown(KeyCode key) { return keys_down.Contains(key); }
        public static bool GetMouseButton(int button) { return button == 0 && touching; }
        internal static void EndFrame() { keys_down.Clear(); }
        internal static void Clear() { keys_down.Clear(); touching = false; }
    }

    public static class Random
    {
        static System.Random rand = new System.Random();
        public static void InitState(int seed) { rand = new System.Random(seed); }
        public static int Range(int min, int max) { return max <= min ? min : rand.Next(min, max); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    /// <summary>Settings come from environment variables, with defaults on this machine.</summary>
    public static class Application
    {
        public static bool quit;
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "skins-game");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        /// <summary>
        /// Only prints the URL; no browser opens, unlike Unity.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
        /// <summary>
        /// Only sets quit and prints; the process keeps running, unlike Unity's player.
        /// </summary>
        public static void Quit() { quit = true; Console.WriteLine("Quit"); }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return Environment.GetEnvironmentVariable("GAME_DEVICE_ID") ?? "device-local"; } }
    }

    /// <summary>Kept in a JSON file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> data;
        static string File_ { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }
        static Dictionary<string, string> Data
        {
            get
            {
                if (data == null)
                    data = File.Exists(File_) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(File_)) : new Dictionary<string, string>();
                return data;
            }
        }
        public static bool HasKey(string key) { return Data.ContainsKey(key); }
        /// <summary>
        /// Each set writes the file at once; Unity keeps changes in memory until Save or quit.
        /// </summary>
        public static void SetInt(string key, int value) { Data[key] = value.ToString(); Save(); }
        public static void SetString(string key, string value) { Data[key] = value; Save(); }
        public static string GetString(string key) { string v; return Data.TryGetValue(key, out v) ? v : ""; }
        public static void Save() { File.WriteAllText(File_, JsonConvert.SerializeObject(Data)); }
    }

    /// <summary>Serializes public and [SerializeField] fields, as Unity does, through Newtonsoft.Json.</summary>
    public static class JsonUtility
    {
        class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField), false)).Cast<MemberInfo>().ToList();
            }
            protected override JsonObjectContract CreateObjectContract(Type type)
            {
                JsonObjectContract contract = base.CreateObjectContract(type);
                if (type.GetConstructor(Type.EmptyTypes) == null)
                {
                    contract.DefaultCreator = () => FormatterServices.GetUninitializedObject(type);
                    contract.DefaultCreatorNonPublic = false;
                }
                return contract;
            }
        }
        static JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly(), ObjectCreationHandling = ObjectCreationHandling.Replace };

        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, settings); }
        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }
        public static void FromJsonOverwrite(string json, object target) { JsonConvert.PopulateObject(json, target, settings); }
    }

    public class Texture2D : Object
    {
        public int width, height;
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
        Color[] pixels;
        public Texture2D(int width, int height)
        {
            this.width = width; this.height = height;
            pixels = Enumerable.Repeat(Color.white, width * height).ToArray();
        }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        /// <summary>
        /// Coordinates outside the texture index the array directly and can throw, where Unity
        /// clamps or repeats them by wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
        public void Apply() { }
    }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        /// <summary>
        /// The pivot is dropped.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
    }

    /// <summary>Art is not here: every path loads a blank placeholder sprite named after it.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object, new()
        {
            // Never null here: Unity returns null for a path with no asset, which this cannot
            // show.
            return new T { name = path };
        }
    }

    public class SpriteRenderer : Component { public Sprite sprite; }

    public class AudioSource : Component
    {
        public float volume = 1f;
        public void Play() { }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) { return state == name; }
    }

    /// <summary>Holds no clips: it always reports the controller's last state, "end".</summary>
    public class Animator : Behaviour
    {
        public void Rebind() { }
        public void SetBool(string name, bool value) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo { state = "end" }; }
    }

    public class Collider2D : Component { public Bounds bounds; }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        /// <summary>
        /// direction is ignored: the hit is the first active collider whose bounds contain the
        /// origin, while Unity casts along direction.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            Collider2D hit = (Collider2D)Object.FindObjectsOfType(typeof(Collider2D)).FirstOrDefault(c => ((Collider2D)c).bounds.Contains(origin));
            return new RaycastHit2D { collider = hit, point = origin };
        }
    }

    /// <summary>Maps screen to world 1:1.</summary>
    public class Camera
    {
        public static Camera main = new Camera();
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }
}
