// Stand-in for the Unity engine: the members the scripts call, and what a host needs to play the
// engine's part (levels, frames, input, GUI, plain physics).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine;

public class Object {
	public string name;
	internal bool destroyed;

	public static implicit operator bool(Object o) => o != null && !o.destroyed;

	/// <summary>
	/// Returns the copied GameObject even when the original is a Component, whereas Unity returns
	/// the copy of that component.
	/// </summary>
	public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
		GameObject copy = (original as GameObject ?? ((Component)original).gameObject).Clone(null);
		copy.transform.position = position;
		copy.transform.rotation = rotation;
		return copy;
	}

	public static T[] FindObjectsOfType<T>() where T : Component =>
		GameObject.scene.Where(g => g).SelectMany(g => g.components.OfType<T>()).ToArray();

	public static void DontDestroyOnLoad(Object target) => ((GameObject)target).kept = true;

	// The object and its children leave the scene at the frame's end.
	public static void Destroy(Object obj) {
		GameObject go = (GameObject)obj;
		// The object tests false at once here, while in Unity it stays non-null until the frame's
		// end. Only a GameObject is accepted, whereas Unity's Destroy also takes a single
		// component.
		go.destroyed = true;
		go.transform.children.ForEach(t => Destroy(t.gameObject));
	}
}

public class GameObject : Object {
	internal static List<GameObject> scene = new();
	internal List<Component> components = new();
	internal bool kept;
	public string tag = "Untagged";
	public Transform transform;

	public GameObject(string name) {
		this.name = name;
		transform = AddComponent<Transform>();
		scene.Add(this);
	}

	public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

	Component Add(Component c) {
		c.gameObject = this;
		components.Add(c);
		return c;
	}

	public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

	public T GetComponentInChildren<T>() where T : Component =>
		GetComponent<T>() ?? transform.children.Select(t => t.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

	public Renderer renderer => GetComponent<Renderer>();

	public static GameObject Find(string name) => scene.FirstOrDefault(g => g && g.name == name);

	public static GameObject[] FindGameObjectsWithTag(string tag) => scene.Where(g => g && g.tag == tag).ToArray();

	/// <summary>
	/// A message that no component receives passes silently here, while Unity's default option logs
	/// an error.
	/// </summary>
	public void SendMessage(string methodName, object value) => Call(methodName, value);

	// Runs the named method, of any visibility, on each component that has it; text is parsed.
	internal void Call(string method, params object[] args) => components.ToList().ForEach(c => Invoke(c, method, args));

	internal static void Invoke(Component c, string method, params object[] args) {
		MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		try { m?.Invoke(c, m.GetParameters().Select((p, i) => System.Convert.ChangeType(args[i], p.ParameterType)).ToArray()); }
		catch (TargetInvocationException e) { throw e.InnerException; }
	}

	// Components get the public fields, as inspector values.
	internal GameObject Clone(Transform parent) {
		GameObject copy = new(parent ? name : name + "(Clone)") { tag = tag };
		copy.transform.parent = parent;
		copy.transform.localPosition = transform.localPosition;
		copy.transform.localRotation = transform.localRotation;
		// Field values are copied as they stand, so a field pointing into the original's hierarchy
		// still points there afterwards; Unity remaps such references to the copy.
		foreach (Component c in components.Skip(1)) {
			Component n = copy.Add((Component)System.Activator.CreateInstance(c.GetType()));
			foreach (FieldInfo f in c.GetType().GetFields().Where(f => !f.IsInitOnly))
				f.SetValue(n, f.GetValue(c));
		}
		transform.children.ForEach(t => t.gameObject.Clone(copy.transform));
		return copy;
	}
}

public class Component : Object {
	public bool enabled = true;
	public GameObject gameObject { get; internal set; }
	public Transform transform => gameObject.transform;
	public AudioSource audio => GetComponent<AudioSource>();
	public Rigidbody rigidbody => GetComponent<Rigidbody>();

	public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
	public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();

	public T GetComponentInParent<T>() where T : Component {
		for (Transform t = transform; t; t = t.parent)
			if (t.GetComponent<T>() is T c) return c;
		return null;
	}
}

public class MonoBehaviour : Component {
	internal bool started;
}

public class Transform : Component {
	internal List<Transform> children = new();
	Transform parentTransform;
	public Vector3 localPosition;
	public Quaternion localRotation = Quaternion.identity;

	// Keeps the world position and rotation, as Unity does.
	public Transform parent {
		get => parentTransform;
		set {
			Vector3 p = position;
			Quaternion r = rotation;
			parentTransform?.children.Remove(this);
			parentTransform = value;
			value?.children.Add(this);
			position = p;
			rotation = r;
		}
	}

	public Vector3 position {
		get => parent ? parent.position + parent.rotation * localPosition : localPosition;
		set => localPosition = parent ? Quaternion.Inverse(parent.rotation) * (value - parent.position) : value;
	}

	public Quaternion rotation {
		get => parent ? parent.rotation * localRotation : localRotation;
		set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
	}

	public Vector3 localEulerAngles {
		get => localRotation.eulerAngles;
		set => localRotation = Quaternion.Euler(value.x, value.y, value.z);
	}

	public Vector3 forward => rotation * new Vector3(0, 0, 1);
	public Vector3 right => rotation * new Vector3(1, 0, 0);

	public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

	public Transform Find(string path) {
		Transform t = this;
		foreach (string n in path.Split('/'))
			t = t?.children.FirstOrDefault(c => c.gameObject.name == n);
		return t;
	}
}

public struct Vector3 {
	public float x, y, z;

	public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

	public float magnitude => System.MathF.Sqrt(x * x + y * y + z * z);

	public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
	public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
	public static Vector3 operator /(Vector3 a, float d) => a * (1 / d);

	public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
}

public struct Quaternion {
	internal N.Quaternion q;

	internal Quaternion(N.Quaternion q) => this.q = q;

	public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

	public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);

	public static Vector3 operator *(Quaternion a, Vector3 v) {
		N.Vector3 r = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), a.q);
		return new Vector3(r.X, r.Y, r.Z);
	}

	public static Quaternion Inverse(Quaternion a) => new Quaternion(N.Quaternion.Inverse(a.q));

	// Turns about z, then x, then y, in degrees, as Unity does.
	public static Quaternion Euler(float x, float y, float z) =>
		new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * Radians, x * Radians, z * Radians));

	const float Radians = System.MathF.PI / 180;

	public Vector3 eulerAngles => new Vector3(
		Degrees(System.MathF.Asin(Mathf.Clamp(2 * (q.W * q.X - q.Y * q.Z), -1, 1))),
		Degrees(System.MathF.Atan2(2 * (q.X * q.Z + q.W * q.Y), 1 - 2 * (q.X * q.X + q.Y * q.Y))),
		Degrees(System.MathF.Atan2(2 * (q.X * q.Y + q.W * q.Z), 1 - 2 * (q.X * q.X + q.Z * q.Z))));

	static float Degrees(float radians) => (radians / Radians + 360) % 360;
}

public struct Rect { public Rect(float x, float y, float width, float height) { } }

public class AddComponentMenu : System.Attribute { public AddComponentMenu(string menuName) { } }

// Components that only keep what was set, so the host can show it.
public class Renderer : Component { }
public class SkinnedMeshRenderer : Renderer { }
public class ParticleSystem : Component { }

public class AudioSource : Component {
	public int plays;
	public void Play() => plays++;
}

public class Animator : Component {
	public readonly Dictionary<string, float> floats = new();
	public readonly List<string> triggers = new();

	public void SetFloat(string name, float value) => floats[name] = value;
	public void SetTrigger(string name) => triggers.Add(name);

	public override string ToString() => string.Join(" ", floats.Select(f => $"{f.Key}={f.Value:F1}").Concat(triggers.Distinct()));
}

// The only collider: a sphere of this radius about the object.
public class CharacterController : Component {
	public float radius = 0.5f;
	public Vector3 velocity;
}

public class Rigidbody : Component {
	public Vector3 velocity;
	public bool freezeRotation;
	internal HashSet<CharacterController> touched = new();
}

public class Collision {
	public GameObject gameObject;
}

public static class Mathf {
	public static float Abs(float f) => System.Math.Abs(f);
	public static float Clamp(float value, float min, float max) => System.Math.Clamp(value, min, max);
}

public static class Random {
	static readonly System.Random random = new System.Random();
	public static int Range(int min, int max) => random.Next(min, max);
}

public static class Time {
	/// <summary>
	/// Fixed at 0.05 s a frame here, whereas Unity measures each frame.
	/// </summary>
	public static float deltaTime = 0.05f;
}

public static class Debug {
	public static void Log(object message) => System.Console.WriteLine(message);
}

public static class Resources {
	public static readonly Dictionary<string, Object[]> folders = new();
	/// <summary>
	/// A folder that was never registered throws here, whereas Unity's LoadAll gives an empty
	/// array.
	/// </summary>
	public static Object[] LoadAll(string path) => folders[path];
}

// The host sets these for the next frame.
public static class Input {
	public static readonly Dictionary<string, float> axes = new();
	public static readonly HashSet<string> buttonsDown = new();

	/// <summary>
	/// Any name reads 0 or false when unset here, whereas Unity throws for an axis or button not
	/// defined in its input settings.
	/// </summary>
	public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
	public static bool GetButtonDown(string buttonName) => buttonsDown.Contains(buttonName);
}

// Keeps what was drawn; the host sets the button clicked and the text typed into the nth field.
public static class GUI {
	public static readonly List<string> drawn = new();
	public static readonly Dictionary<int, string> typed = new();
	public static string click;
	internal static int fields;

	public static void Box(Rect position, string text) { }

	public static void Label(Rect position, string text) => drawn.Add(text);

	public static bool Button(Rect position, string text) {
		drawn.Add("[" + text + "]");
		if (text != click) return false;
		click = null;
		return true;
	}

	public static string TextField(Rect position, string text) {
		int n = fields++;
		if (typed.Remove(n, out string t)) text = t;
		drawn.Add("field " + n + ": " + text);
		return text;
	}
}

public static class Application {
	public static readonly Dictionary<string, System.Action> levels = new();
	public static string loadedLevelName;
	static string pending;

	public static bool isLoadingLevel => pending != null;

	// Takes effect at the frame's end, or before the first frame.
	public static void LoadLevel(string name) => pending = name;

	// Start once, Update, physics, OnGUI, exceptions logged; then destroyed objects leave, and a level
	// asked for is built in a scene cleared but for kept objects.
	public static void RunFrame() {
		Load();
		MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
		foreach (MonoBehaviour b in behaviours)
			Safe(() => {
				// Start runs here whether or not the behaviour is enabled, and OnGUI below runs
				// for every behaviour; Unity holds Start until a script is enabled and skips OnGUI
				// on disabled ones.
				if (!b.started) {
					b.started = true;
					GameObject.Invoke(b, "Start");
				}
				if (b.enabled) GameObject.Invoke(b, "Update");
			});
		foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>()) {
			body.velocity.y -= 9.81f * Time.deltaTime;
			body.transform.position += body.velocity * Time.deltaTime;
			// touched keeps each pair for good, so a body meets a controller only once. Unity
			// raises OnCollisionEnter again when the two part and meet anew.
			foreach (CharacterController c in Object.FindObjectsOfType<CharacterController>())
				if (c.gameObject != body.gameObject && (c.transform.position - body.transform.position).magnitude < c.radius && body.touched.Add(c))
					Safe(() => body.gameObject.Call("OnCollisionEnter", new Collision { gameObject = c.gameObject }));
		}
		GUI.drawn.Clear();
		GUI.fields = 0;
		foreach (MonoBehaviour b in behaviours)
			Safe(() => GameObject.Invoke(b, "OnGUI"));
		GameObject.scene.RemoveAll(g => g.destroyed);
		Load();
		Input.axes.Clear();
		Input.buttonsDown.Clear();
		GUI.click = null;
		GUI.typed.Clear();
	}

	static void Load() {
		if (pending == null) return;
		GameObject.scene.RemoveAll(g => !g.kept);
		loadedLevelName = pending;
		pending = null;
		Safe(levels[loadedLevelName]);
	}

	static void Safe(System.Action action) {
		try { action(); }
		catch (System.Exception e) { Debug.Log(e.GetType().Name + ": " + e.Message); }
	}
}
