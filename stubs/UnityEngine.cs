// Stand-in for the Unity engine: the parts of UnityEngine, UnityEngine.UI and UnityEngine.SceneManagement
// that the game's scripts call, a plain player loop (Engine) and sphere physics. Nothing is drawn, no
// sound plays and no page opens: those calls print one line to standard output saying what they would do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		// Marks the object; the player loop removes it, with its children, at the end of the frame.
		public static void Destroy(Object obj) { obj.destroyed = true; }

		public static Object[] FindObjectsOfType(Type type)
		{
			IList found = Engine.Live<Component>().Where(type.IsInstanceOfType).ToList();
			Array result = Array.CreateInstance(type, found.Count);
			found.CopyTo(result, 0);
			return (Object[])result;
		}

		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
		{
			GameObject copy = Instantiate(original);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}

		// Copies the object with its children: public and [SerializeField] fields are copied, pointing
		// at the copies where they point inside the copied tree.
		public static GameObject Instantiate(GameObject original)
		{
			var copies = new Dictionary<object, object>();
			GameObject copy = Copy(original, copies);
			foreach (var pair in copies.Where(p => p.Key is Component))
				for (Type t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
							f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), copies));
			copy.name = original.name + "(Clone)";
			// The copy is always set active here, unlike Unity, where a copy of an inactive object
			// stays inactive.
			copy.SetActive(true);
			return copy;
		}

		static GameObject Copy(GameObject source, Dictionary<object, object> copies)
		{
			var copy = new GameObject(source.name) { tag = source.tag, active = source.active };
			copy.components.Clear();
			copies[source] = copy;
			foreach (Component c in source.components)
				copy.Attach((Component)(copies[c] = Activator.CreateInstance(c.GetType())));
			foreach (Transform child in source.transform.children)
				Copy(child.gameObject, copies).transform.SetParent(copy.transform, false);
			return copy;
		}

		static object Remap(object value, Dictionary<object, object> copies)
		{
			if (value is IList list)
			{
				IList copy = value is Array ? Array.CreateInstance(value.GetType().GetElementType(), list.Count) : (IList)Activator.CreateInstance(value.GetType());
				for (int i = 0; i < list.Count; i++)
					if (copy.IsFixedSize) copy[i] = Remap(list[i], copies); else copy.Add(Remap(list[i], copies));
				return copy;
			}
			return value is Object && copies.TryGetValue(value, out object mapped) ? mapped : value;
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool active = true;
		public string tag = "Untagged";
		public Transform transform;

		public GameObject(string name)
		{
			this.name = name;
			Attach(new Transform());
			Engine.objects.Add(this);
		}

		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		// A RectTransform added to a UI object takes the place of its Transform.
		internal void Attach(Component c)
		{
			c.gameObject = this;
			if (c is Transform t)
			{
				components.Remove(transform);
				transform = t;
			}
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			Attach(c);
			if (activeInHierarchy) Wake();
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray(); }

		internal IEnumerable<GameObject> Tree()
		{
			return new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Tree()));
		}

		public void SetActive(bool value)
		{
			// No OnEnable or OnDisable is sent here, unlike Unity, which sends them when a
			// behaviour's object turns active or inactive.
			active = value;
			if (activeInHierarchy) Wake();
		}

		// Awake goes once to each behaviour, when it first stands on an active object.
		void Wake()
		{
			foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>().Where(b => !b.awake))
			{
				b.awake = true;
				Engine.Send(b, "Awake");
			}
		}

		public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		/// <summary>
		/// A tag that no object carries just gives no match here, unlike Unity, which throws when
		/// the tag is not defined in the project.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
	}

	public class MonoBehaviour : Component
	{
		internal bool awake, started;
	}

	// The player loop: one call runs a frame, another empties the scene.
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		public static void Clear()
		{
			objects.Clear();
			Physics.touching.Clear();
			Time.time = 0;
		}

		public static void Frame(float seconds)
		{
			Time.deltaTime = seconds;
			Time.time += seconds;
			StartNew();
			foreach (MonoBehaviour b in Live<MonoBehaviour>())
				if (b.started && b.gameObject.activeInHierarchy && !b.gameObject.destroyed) Send(b, "Update");
			Physics.Step();
			foreach (GameObject g in objects.Where(g => g.destroyed && g.transform.parent != null).ToList())
				g.transform.parent.children.Remove(g.transform);
			objects.RemoveAll(Doomed);
			StartNew();
		}

		// Start goes once to each active behaviour before its first Update, and so before the input
		// that the host passes on between frames.
		static void StartNew()
		{
			foreach (MonoBehaviour b in Live<MonoBehaviour>().Where(b => !b.started))
			{
				b.started = true;
				Send(b, "Start");
			}
		}

		static bool Doomed(GameObject g) { return g.destroyed || g.transform.parent != null && Doomed(g.transform.parent.gameObject); }

		internal static List<T> Live<T>() { return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList(); }

		// Messages reach a script's private methods by name, as the engine sends them.
		internal static void Send(MonoBehaviour b, string message, params object[] args)
		{
			var key = (b.GetType(), message);
			if (!methods.TryGetValue(key, out MethodInfo m))
				methods[key] = m = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args.Select(a => a.GetType()).ToArray(), null);
			m?.Invoke(b, args);
		}
	}

	public class Transform : Component
	{
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		internal Transform parent;
		internal List<Transform> children = new List<Transform>();

		public Vector3 position
		{
			get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
			set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
		}

		public Quaternion rotation
		{
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public int childCount { get { return children.Count; } }

		public void Translate(Vector3 translation) { position = position + rotation * translation; }
		public void LookAt(Vector3 point) { LookAt(point, Vector3.up); }
		public void LookAt(Vector3 point, Vector3 up) { rotation = Quaternion.LookRotation(point - position, up); }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			parent?.children.Remove(this);
			parent = newParent;
			parent?.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
			}
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		public static Vector3 back { get { return new Vector3(0, 0, -1); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }

		public float magnitude { get { return (float)Math.Sqrt(Dot(this, this)); } }
		public Vector3 normalized { get { return this / magnitude; } }

		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
	}

	// Unity's rotation conventions, handing the arithmetic on to System.Numerics.
	public struct Quaternion
	{
		System.Numerics.Quaternion q;
		Quaternion(System.Numerics.Quaternion q) { this.q = q; }

		public static Quaternion identity { get { return new Quaternion(System.Numerics.Quaternion.Identity); } }
		public static Quaternion Inverse(Quaternion a) { return new Quaternion(System.Numerics.Quaternion.Inverse(a.q)); }

		// Turns +z to forward and +y towards up.
		public static Quaternion LookRotation(Vector3 forward, Vector3 up)
		{
			if (forward.magnitude == 0) return identity;
			Vector3 f = forward.normalized, r = Vector3.Cross(up, f).normalized, u = Vector3.Cross(f, r);
			return new Quaternion(System.Numerics.Quaternion.CreateFromRotationMatrix(new System.Numerics.Matrix4x4(r.x, r.y, r.z, 0, u.x, u.y, u.z, 0, f.x, f.y, f.z, 0, 0, 0, 0, 1)));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) { return new Quaternion(a.q * b.q); }
		public static Vector3 operator *(Quaternion a, Vector3 v)
		{
			System.Numerics.Vector3 r = System.Numerics.Vector3.Transform(new System.Numerics.Vector3(v.x, v.y, v.z), a.q);
			return new Vector3(r.X, r.Y, r.Z);
		}
	}

	public static class Mathf
	{
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
	}

	public static class Random
	{
		static System.Random random = new System.Random();
		public static int Range(int min, int max) { return random.Next(min, max); }
	}

	public static class Time
	{
		public static float deltaTime, time;
	}

	public static class Debug
	{
		/// <summary>
		/// Logs go to standard error here rather than to a Unity console, so they stay apart from
		/// the status lines on standard output.
		/// </summary>
		public static void Log(object message) { Console.Error.WriteLine(message); }
	}

	public class Camera : Component
	{
		public static Camera main { get { return GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>(); } }
	}

	public static class Application
	{
		static string dataPath = Path.Combine(Path.GetTempPath(), "bush-hunter");
		public static bool quitting;

		public static string persistentDataPath
		{
			get { Directory.CreateDirectory(dataPath); return dataPath; }
			// The path can be set here, unlike Unity's persistentDataPath, which is read-only.
			set { dataPath = value; }
		}

		public static void Quit() { quitting = true; Console.WriteLine("application: quits"); }
		public static void OpenURL(string url) { Console.WriteLine("browser: opens " + url); }
		public static void ExternalEval(string script) { Console.WriteLine("page: runs " + script); }
	}

	public class AudioClip : Object { }

	public class AudioSource : Component
	{
		public AudioClip clip;
		public bool isPlaying;
		bool paused;

		/// <summary>
		/// isPlaying stays true until Pause or Stop, because no clip ever ends here, unlike Unity,
		/// where it turns false when a non-looping clip finishes.
		/// </summary>
		public void Play() { Say("plays", true, false); }
		public void Pause() { if (isPlaying) Say("pauses", false, true); }
		public void UnPause() { if (paused) Say("resumes", true, false); }
		public void Stop() { Say("stops", false, false); }
		public void PlayOneShot(AudioClip effect) { Console.WriteLine("sound: effect " + effect?.name); }

		void Say(string what, bool playing, bool pausing)
		{
			isPlaying = playing;
			paused = pausing;
			Console.WriteLine("sound: " + what + " " + clip?.name);
		}
	}

	// No animation runs here, so no state's tag matches.
	public class Animator : Component
	{
		Dictionary<string, bool> bools = new Dictionary<string, bool>();
		public void SetBool(string name, bool value) { bools[name] = value; }
		public bool GetBool(string name) { return bools.TryGetValue(name, out bool value) && value; }
		public static int StringToHash(string name) { return name.Aggregate(17, (h, c) => h * 31 + c); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo(); }
	}

	public struct AnimatorStateInfo
	{
		public int tagHash;
	}

	public enum TextureFormat { ARGB32 }
	public enum TextureWrapMode { Repeat, Clamp }

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public class Texture2D : Object
	{
		public readonly int width, height;
		public TextureWrapMode wrapMode;
		Color[] pixels;

		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
		public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
		public void Apply() { }
	}

	public class CanvasGroup : Component
	{
		public float alpha;
	}

	// A sphere around its object's position.
	public class Collider : Component
	{
		public float radius = 0.5f;
		public bool isTrigger;
	}

	public class Collision
	{
		public GameObject gameObject;
	}

	public struct RaycastHit
	{
		public Collider collider;
	}

	public static class Physics
	{
		internal static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		// The nearest solid collider that the segment enters, leaving out those that hold its start.
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Vector3 line = end - start;
			float nearest = float.MaxValue;
			foreach (Collider c in Engine.Live<Collider>())
			{
				Vector3 toCentre = c.transform.position - start;
				float along = Math.Clamp(Vector3.Dot(toCentre, line) / Vector3.Dot(line, line), 0f, 1f);
				float off = (toCentre - line * along).magnitude;
				// Trigger colliders are never hit here, unlike Unity, whose Linecast hits triggers
				// unless queriesHitTriggers is turned off.
				if (c.isTrigger || toCentre.magnitude < c.radius || !(off < c.radius)) continue;
				float entry = line.magnitude * along - (float)Math.Sqrt(c.radius * c.radius - off * off);
				if (entry < nearest)
				{
					nearest = entry;
					hit.collider = c;
				}
			}
			return hit.collider != null;
		}

		// After Update: trigger and collision messages for the pairs of colliders that overlap.
		internal static void Step()
		{
			List<Collider> all = Engine.Live<Collider>();
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
				{
					Collider a = all[i], b = all[j];
					if (a.gameObject == b.gameObject || (a.transform.position - b.transform.position).magnitude >= a.radius + b.radius) continue;
					now.Add((a, b));
					bool was = touching.Contains((a, b));
					// Messages go to any overlapping pair here, unlike Unity, which sends them
					// only when one of the two has a Rigidbody. Solid pairs are not pushed apart,
					// and no OnCollisionStay or OnCollisionExit is ever sent.
					if (a.isTrigger || b.isTrigger) Tell(a, b, was ? "OnTriggerStay" : "OnTriggerEnter");
					else if (!was) Tell(a, b, "OnCollisionEnter");
				}
			foreach ((Collider a, Collider b) in touching.Where(p => !now.Contains(p) && (p.Item1.isTrigger || p.Item2.isTrigger)))
				Tell(a, b, "OnTriggerExit");
			touching = now;
		}

		static void Tell(Collider a, Collider b, string message)
		{
			foreach ((Collider self, Collider other) in new[] { (a, b), (b, a) })
				foreach (MonoBehaviour m in self.gameObject.components.OfType<MonoBehaviour>().ToList())
					Engine.Send(m, message, message == "OnCollisionEnter" ? new Collision { gameObject = other.gameObject } : (object)other);
		}
	}

	public class ExecuteInEditMode : Attribute { }
	public class HideInInspector : Attribute { }
	public class SerializeField : Attribute { }
}

namespace UnityEngine.UI
{
	public class Image : Component
	{
		public float fillAmount = 1;
	}

	public class Text : Component
	{
		public string text = "";
	}

	public class Button : Component
	{
		public bool interactable = true;
	}
}

namespace UnityEngine.SceneManagement
{
	// Only here so that GuiManager's using finds the namespace.
	public static class SceneManager { }
}
