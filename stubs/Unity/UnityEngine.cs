// Stand-in for the Unity engine, not the engine: only the members that the game's scripts call, and
// Engine, Input.SetButton and GameObject.prefab for the host. No renderer, physics or sound device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
		public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
		public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		/// <summary>Turns z degrees around z, then x around x, then y around y.</summary>
		public static Quaternion Euler(float x, float y, float z) => Turn(0, 1, 0, y) * Turn(1, 0, 0, x) * Turn(0, 0, 1, z);

		static Quaternion Turn(float ax, float ay, float az, float degrees)
		{
			var half = degrees * MathF.PI / 360;
			var sin = MathF.Sin(half);
			return new Quaternion(ax * sin, ay * sin, az * sin, MathF.Cos(half));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
			a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
	}

	public struct Rect
	{
		public float width, height;
	}

	public static class Mathf
	{
		public static float Min(float a, float b) => Math.Min(a, b);
		public static float Floor(float f) => MathF.Floor(f);
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();
		public static int Range(int min, int max) => random.Next(min, max);
	}

	public static class Time
	{
		public static float deltaTime, timeScale = 1;
		internal static float time;
		internal static int frameCount;
	}

	public static class Input
	{
		public static Vector3 mousePosition;
		static bool down, up;
		/// <summary>The host presses (true) or releases Fire1.</summary>
		public static void SetButton(bool pressed) { down = pressed; up = !pressed; }
		public static bool GetButtonDown(string buttonName) => buttonName == "Fire1" && down;
		public static bool GetButtonUp(string buttonName) => buttonName == "Fire1" && up;
		internal static void EndFrame() => down = up = false;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine("log: " + message);
	}

	public static class Application
	{
		public static void OpenURL(string url) => Console.WriteLine("open url: " + url);
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values live in memory for the run only. Unity writes PlayerPrefs to storage that
		/// outlasts the process.
		/// </summary>
		static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
		public static bool HasKey(string key) => prefs.ContainsKey(key);
		public static void SetInt(string key, int value) => prefs[key] = value;
		public static void SetString(string key, string value) => prefs[key] = value;
		public static int GetInt(string key) => prefs.TryGetValue(key, out var v) && v is int i ? i : 0;
		public static string GetString(string key) => prefs.TryGetValue(key, out var v) && v is string s ? s : "";
		public static void DeleteAll() => prefs.Clear();
	}

	public static class JsonUtility
	{
		/// <summary>
		/// Uses Newtonsoft.Json, which reads top-level arrays and properties. Unity's JsonUtility
		/// reads neither.
		/// </summary>
		public static T FromJson<T>(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
	}

	public class WWW
	{
		public static string EscapeURL(string s) => Uri.EscapeDataString(s);
	}

	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	/// <summary>A finished operation: the coroutine that yields it resumes next frame.</summary>
	public class AsyncOperation { }

	public class ExecuteInEditMode : Attribute { }

	public enum ForceMode { Impulse }

	public class Object
	{
		public string name;

		/// <summary>
		/// The copy's behaviours get Awake and Start on the next Engine.Step. Unity calls Awake on
		/// an active clone inside Instantiate itself.
		/// </summary>
		public static GameObject Instantiate(GameObject original) => original.Copy();

		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
		{
			var copy = original.Copy();
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}

		/// <summary>
		/// Removes the object and its children at once. Unity destroys objects at the end of the
		/// current frame.
		/// </summary>
		public static void Destroy(GameObject obj)
		{
			obj.transform.SetParent(null);
			obj.Remove();
		}

		public static void DestroyImmediate(GameObject obj) => Destroy(obj);
	}

	public class Sprite : Object { }

	public class AudioClip : Object { }

	public class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		readonly List<Component> components = new List<Component>();
		public Transform transform;
		public string tag = "Untagged";
		public bool activeSelf = true;
		/// <summary>A prefab asset: it and its children stay out of the scene; its copies join it.</summary>
		public bool prefab;
		internal bool destroyed;

		public GameObject(string name)
		{
			this.name = name;
			all.Add(this);
			AddComponent<Transform>();
		}

		public bool activeInHierarchy => !destroyed && activeSelf
			&& (transform.parent == null ? !prefab : transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value) => activeSelf = value;

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			if (component is Transform t)
			{
				components.Remove(transform);
				transform = t;
			}
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		internal IEnumerable<MonoBehaviour> behaviours => components.OfType<MonoBehaviour>();

		public static GameObject Find(string name) => all.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

		/// <summary>
		/// An unknown tag gives an empty array here. Unity throws for a tag that is not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) => all.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();

		/// <summary>Calls the method on each behaviour of the object that has it.</summary>
		public void SendMessage(string methodName, object value = null)
		{
			// A missing method is skipped without a word. Unity's default SendMessage logs an
			// error when no receiver has the method.
			foreach (var b in behaviours.ToArray())
				b.Call(methodName, value);
		}

		internal GameObject Copy()
		{
			var copy = new GameObject(name) { tag = tag, activeSelf = activeSelf };
			copy.components.Clear();
			foreach (var c in components)
			{
				var k = c.Copy();
				k.gameObject = copy;
				copy.components.Add(k);
				if (k is Transform t)
					copy.transform = t;
			}
			foreach (Transform child in transform)
				child.gameObject.Copy().transform.SetParent(copy.transform);
			return copy;
		}

		internal void Remove()
		{
			destroyed = true;
			all.Remove(this);
			foreach (Transform child in transform)
				child.gameObject.Remove();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		internal virtual Component Copy() => (Component)MemberwiseClone();
	}

	public class Transform : Component, IEnumerable
	{
		public Vector3 position, localScale = new Vector3(1, 1, 1);
		public Quaternion rotation = Quaternion.identity;
		List<Transform> children = new List<Transform>();
		public Transform parent { get; private set; }
		/// <summary>
		/// These are fixed world axes. In Unity, right, up and forward turn with the transform's
		/// rotation.
		/// </summary>
		public Vector3 right => new Vector3(1, 0, 0);
		public Vector3 up => new Vector3(0, 1, 0);
		public Vector3 forward => new Vector3(0, 0, 1);
		public int childCount => children.Count;

		public void SetParent(Transform p)
		{
			parent?.children.Remove(this);
			parent = p;
			p?.children.Add(this);
		}

		public int GetSiblingIndex() => parent.children.IndexOf(this);

		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		internal override Component Copy()
		{
			var t = (Transform)base.Copy();
			t.children = new List<Transform>();
			t.parent = null;
			return t;
		}
	}

	public class RectTransform : Transform
	{
		public Rect rect;
	}

	public class MonoBehaviour : Component
	{
		internal bool awoken, started;

		public void StartCoroutine(IEnumerator routine) => Engine.Run(this, routine);

		internal void Call(string method, object arg = null)
		{
			var m = GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			m?.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { arg });
		}

		internal override Component Copy()
		{
			var b = (MonoBehaviour)base.Copy();
			b.awoken = b.started = false;
			return b;
		}
	}

	public class Camera : Component
	{
		public static Camera main => GameObject.all.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

		/// <summary>Screen x, y are world x, y; z is the depth from the camera.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 p) => new Vector3(p.x, p.y, transform.position.z + p.z);
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
		public float mass = 1;
		public Vector3 velocity;
		public void AddForce(Vector3 force, ForceMode mode) => velocity = velocity + force * (1 / mass);
	}

	public class Collider : Component { }

	public class SphereCollider : Collider { }

	public class Collision
	{
		public Collider collider;
	}

	public struct ClothSphereColliderPair
	{
		public SphereCollider first;
		public ClothSphereColliderPair(SphereCollider a) => first = a;
	}

	public class Cloth : Component
	{
		public ClothSphereColliderPair[] sphereColliders = new ClothSphereColliderPair[0];
	}

	public class AudioSource : Component
	{
		public float volume = 1;
		public void PlayOneShot(AudioClip clip) => Console.WriteLine($"sound: {clip.name} from {gameObject.name}");
	}

	public class Animator : Component
	{
		public void Play(string stateName) => Console.WriteLine($"animation: {stateName} on {gameObject.name}");
	}

	/// <summary>The frame loop, which the host drives.</summary>
	public static class Engine
	{
		class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator routine;
			public float until;
			public int frame;
		}

		static readonly List<Routine> routines = new List<Routine>();

		/// <summary>Empties the scene for a new launch; PlayerPrefs stay.</summary>
		public static void Reset()
		{
			GameObject.all.Clear();
			routines.Clear();
			Time.timeScale = 1;
			Input.EndFrame();
		}

		internal static void Run(MonoBehaviour owner, IEnumerator routine)
		{
			var r = new Routine { owner = owner, routine = routine };
			routines.Add(r);
			Resume(r);
		}

		static void Resume(Routine r)
		{
			if (!r.routine.MoveNext())
			{
				routines.Remove(r);
				return;
			}
			r.frame = Time.frameCount;
			r.until = r.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
		}

		public static void Step(float step)
		{
			Time.frameCount++;
			Time.deltaTime = step * Time.timeScale;
			Time.time += Time.deltaTime;
			var live = GameObject.all.Where(o => o.activeInHierarchy).SelectMany(o => o.behaviours).ToArray();
			foreach (var b in live.Where(b => !b.awoken))
			{
				b.awoken = true;
				b.Call("Awake");
			}
			foreach (var b in live.Where(b => !b.started))
			{
				b.started = true;
				b.Call("Start");
			}
			foreach (var b in live.Where(b => b.gameObject.activeInHierarchy))
				b.Call("Update");
			routines.RemoveAll(r => r.owner.gameObject.destroyed);
			foreach (var r in routines.ToArray())
				if (!r.owner.gameObject.destroyed && r.frame < Time.frameCount && Time.time >= r.until - 1e-4f)
					Resume(r);
			Input.EndFrame();
		}
	}
}
