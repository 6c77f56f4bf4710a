// Stand-in for Unity's GameObject (see README): components, tag, layer, activity, Find, SendMessage, Unity 4 shortcuts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool self = true, inScene, keepOnLoad, dying;
		readonly Transform tr;

		/// <summary>
		/// A plain field that accepts any string, whereas Unity rejects a tag not defined in the
		/// project.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool scene)
		{
			this.name = name;
			tr = new Transform();
			tr.go = this;
			components.Add(tr);
			if (scene) {
				inScene = true;
				SceneObjects.Add(this);
			}
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return self; } }
		public bool activeInHierarchy { get { return self && (tr.parentT == null || tr.parentT.go.activeInHierarchy); } }

		/// <summary>
		/// Plain string comparison, so an undefined tag simply gives false, where Unity reports an
		/// error.
		/// </summary>
		public bool CompareTag(string tag) { return this.tag == tag; }

		internal List<GameObject> Subtree()
		{
			List<GameObject> list = new List<GameObject>();
			AddSubtree(list);
			return list;
		}

		void AddSubtree(List<GameObject> list)
		{
			list.Add(this);
			foreach (Transform child in tr.children) child.go.AddSubtree(list);
		}

		public void SetActive(bool value)
		{
			if (self == value) return;
			List<GameObject> tree = Subtree();
			bool[] before = new bool[tree.Count];
			for (int i = 0; i < tree.Count; i++) before[i] = tree[i].activeInHierarchy;
			self = value;
			Loop.ActivityChanged(tree, before);
		}

		internal void DestroyTree()
		{
			if (dying || destroyed) return;
			List<GameObject> tree = Subtree();
			foreach (GameObject g in tree) g.dying = true;
			foreach (GameObject g in tree)
				foreach (Component c in g.components.ToArray()) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.live && !mb.destroyed) { mb.live = false; Loop.Call(mb, "OnDisable"); }
				}
			foreach (GameObject g in tree)
				foreach (Component c in g.components.ToArray()) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.awoken && !mb.destroyed && !mb.dying) { mb.dying = true; Loop.Call(mb, "OnDestroy"); }
				}
			if (tr.parentT != null) tr.parentT.children.Remove(tr);
			tr.parentT = null;
			foreach (GameObject g in tree) {
				g.destroyed = true;
				foreach (Component c in g.components) c.destroyed = true;
				SceneObjects.Remove(g);
			}
		}

		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split(new char[] { '/' }, 2);
			foreach (GameObject g in SceneObjects)
				if (!g.destroyed && g.name == parts[0] && g.activeInHierarchy && (!name.StartsWith("/") || g.transform.parent == null)) {
					if (parts.Length == 1) return g;
					Transform t = g.transform.Find(parts[1]);
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject g in SceneObjects)
				if (!g.destroyed && g.tag == tag && g.activeInHierarchy) return g;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject g in SceneObjects)
				if (!g.destroyed && g.tag == tag && g.activeInHierarchy) list.Add(g);
			return list.ToArray();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (inScene && activeInHierarchy) Loop.Wake(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				if (!c.destroyed && c.GetType().Name == type) return c;
			return null;
		}

		public T[] GetComponents<T>() where T : Component
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
				if (!c.destroyed && c is T) list.Add((T)c);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
		{
			List<T> list = new List<T>();
			foreach (GameObject g in Subtree())
				if (includeInactive || g.activeInHierarchy)
					foreach (Component c in g.components)
						if (!c.destroyed && c is T) list.Add((T)c);
			return list.ToArray();
		}

		public void SendMessage(string methodName, object value)
		{
			foreach (Component c in components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed) Loop.Send(mb, methodName, value);
			}
		}

		public Camera camera { get { return GetComponent<Camera>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public Light light { get { return GetComponent<Light>(); } }
	}
}
