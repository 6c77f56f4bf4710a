// Stand-in for Unity's player loop (see README): lifecycle messages, the frame order, pending destroys and loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Loop
	{
		internal static bool inFrame;
		internal static List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		internal static List<Action> loads = new List<Action>();
		static Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		internal static void Reset()
		{
			foreach (GameObject g in Object.SceneObjects) {
				g.destroyed = true;
				foreach (Component c in g.components) c.destroyed = true;
			}
			Object.SceneObjects.Clear();
			destroys.Clear();
			loads.Clear();
			Coroutine.all.Clear();
			inFrame = false;
		}

		internal static MethodInfo Find(Type type, string name)
		{
			Dictionary<string, MethodInfo> table;
			if (!methods.TryGetValue(type, out table)) methods[type] = table = new Dictionary<string, MethodInfo>();
			MethodInfo found;
			if (table.TryGetValue(name, out found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) { found = m; break; }
			table[name] = found;
			return found;
		}

		internal static bool Send(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = Find(mb.GetType(), name);
			if (m == null) return false;
			try {
				object result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new object[] { arg });
				IEnumerator routine = result as IEnumerator;
				if (routine != null) mb.StartCoroutine(routine);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
			} catch (Exception e) {
				Debug.LogException(e);
			}
			return true;
		}

		internal static void Call(MonoBehaviour mb, string name) { Send(mb, name, null); }

		internal static void Wake(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.destroyed || !mb.go.inScene || !mb.go.activeInHierarchy) return;
			if (!mb.awoken) {
				mb.awoken = true;
				Call(mb, "Awake");
			}
			Refresh(mb);
		}

		internal static void Refresh(MonoBehaviour mb)
		{
			if (!mb.awoken || mb.dying) return;
			bool active = !mb.destroyed && mb.go.inScene && mb.go.activeInHierarchy;
			bool should = active && mb.isEnabled;
			if (!active) Coroutine.Stop(mb);
			if (should == mb.live) return;
			mb.live = should;
			Call(mb, should ? "OnEnable" : "OnDisable");
		}

		internal static void ActivityChanged(List<GameObject> tree, bool[] before)
		{
			for (int i = 0; i < tree.Count; i++) {
				GameObject g = tree[i];
				if (g.destroyed || !g.inScene || g.activeInHierarchy == before[i]) continue;
				foreach (Component c in g.components.ToArray())
					if (g.activeInHierarchy) Wake(c);
					else if (c is MonoBehaviour) Refresh((MonoBehaviour)c);
			}
		}

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject g in Object.SceneObjects)
				if (!g.destroyed && g.activeInHierarchy)
					foreach (Component c in g.components)
						if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
			return list;
		}

		static void ForLive(string name)
		{
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.live && mb.started && !mb.destroyed) Call(mb, name);
		}

		static void StartNew()
		{
			for (int round = 0; round < 10; round++) {
				bool any = false;
				foreach (MonoBehaviour mb in Behaviours())
					if (mb.live && !mb.started && !mb.destroyed) {
						mb.started = true;
						any = true;
						Call(mb, "Start");
					}
				if (!any) return;
			}
		}

		internal static void SendToAll(string name, object arg)
		{
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.awoken && !mb.destroyed) Send(mb, name, arg);
		}

		static void EngineFrames(float dt)
		{
			foreach (GameObject g in Object.SceneObjects.ToArray())
				if (!g.destroyed && g.activeInHierarchy)
					foreach (Component c in g.components.ToArray()) {
						if (c.destroyed || (c is Behaviour && !((Behaviour)c).isEnabled)) continue;
						try { c.EngineFrame(dt); } catch (Exception e) { Debug.LogException(e); }
					}
		}

		static void FixedSteps()
		{
			// At most 50 fixed steps run per frame, and a backlog of more than one step is then
			// dropped; Unity bounds catch-up with Time.maximumDeltaTime instead.
			for (int n = 0; n < 50 && Time.fixedDeltaTime > 0f && Time.fixedPending >= Time.fixedDeltaTime; n++) {
				float step = Time.fixedDeltaTime;
				Time.fixedPending -= step;
				Time.inFixed = true;
				ForLive("FixedUpdate");
				try { Physics.Simulate(step); } catch (Exception e) { Debug.LogException(e); }
				Time.inFixed = false;
			}
			if (Time.fixedPending > Time.fixedDeltaTime) Time.fixedPending = 0f;
		}

		static void RunDestroys()
		{
			for (int round = 0; round < 10 && destroys.Count > 0; round++) {
				List<KeyValuePair<Object, float>> due = destroys.FindAll(d => d.Value <= Time.time);
				if (due.Count == 0) return;
				destroys.RemoveAll(d => d.Value <= Time.time);
				foreach (KeyValuePair<Object, float> d in due) Object.DestroyNow(d.Key);
			}
		}

		internal static void Frame()
		{
			inFrame = true;
			try {
				Input.NextFrame();
				Time.Advance();
				FixedSteps();
				StartNew();
				ForLive("Update");
				Coroutine.Run(Coroutine.Normal);
				EngineFrames(Time.deltaTime);
				ForLive("LateUpdate");
				GUI.BeginFrame();
				// OnGUI runs once per frame here; Unity calls it several times per frame, once for
				// each GUI event such as layout and repaint.
				ForLive("OnGUI");
				GUI.EndFrame();
				Coroutine.Run(Coroutine.EndOfFrame);
				RunDestroys();
				while (loads.Count > 0) {
					Action load = loads[0];
					loads.RemoveAt(0);
					load();
				}
			} finally {
				inFrame = false;
			}
		}
	}
}
