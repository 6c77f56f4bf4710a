// Stand-in for Unity's Animator (see README): keeps parameters, the state last played and IK goals (each frame after its state, an IK pass: the goals start from the object's place and weight 0, then OnAnimatorIK(0); IK setters outside it log an error and do nothing, as in Unity); `states` = "name Param=value length [time:Method] [from-to:Curve[=value]] [from-to:@bone=(x,y,z)] [loop]; ..." plays the first state whose parameter holds, sends its events, sets its curves (1 or value inside the window, else 0) and moves a bone from its rest place by (x,y,z) inside the window.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public enum AvatarIKGoal { LeftFoot, RightFoot }

	public class Avatar : Object
	{
		internal Avatar() { }
	}

	public struct AnimatorStateInfo
	{
		internal string name;

		/// <summary>
		/// An exact string match on the stored name; Unity also accepts a layer-qualified name such
		/// as "Base Layer.Run".
		/// </summary>
		public bool IsName(string name) { return this.name != null && this.name == name; }
	}

	public class Animator : Behaviour
	{
		class Table
		{
			public Animator owner;
			public Dictionary<string, float> values = new Dictionary<string, float>();
			public Dictionary<AvatarIKGoal, Vector3> ik = new Dictionary<AvatarIKGoal, Vector3>();
			public Dictionary<AvatarIKGoal, float> weights = new Dictionary<AvatarIKGoal, float>();
			public HashSet<string> triggers = new HashSet<string>();
			public Dictionary<Transform, Vector3> rest = new Dictionary<Transform, Vector3>();
		}

		Table table;
		string state;
		public float speed = 1f;
		public string states;
		string playing;
		float played;
		bool inIK;
		public bool stabilizeFeet;
		public Avatar avatar;
		public float feetPivotActive;
		public float gravityWeight;
		public Vector3 pivotPosition;
		public float pivotWeight;
		public float leftFeetBottomHeight;

		public Animator() { }

		Table Values()
		{
			if (table == null || table.owner != this)
			{
				Table old = table;
				table = new Table { owner = this };
				if (old != null)
					table.values = new Dictionary<string, float>(old.values);
			}
			return table;
		}

		float Get(string name)
		{
			float v;
			return Values().values.TryGetValue(name, out v) ? v : 0f;
		}

		string[] Find(string name)
		{
			foreach (string entry in states.Split(';'))
			{
				string[] w = entry.Trim().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
				string[] cond = w.Length > 2 ? w[1].Split('=') : null;
				if (cond != null && (name != null ? w[0] == name : Get(cond[0]) == Num(cond[1]))) return w;
			}
			return null;
		}

		static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		void Curves(string[] w, float from, float to)
		{
			for (int i = 3; i < w.Length; i++)
			{
				string[] tm = w[i].Split(':');
				if (tm.Length < 2) continue;
				string[] window = tm[0].Split('-');
				string[] curve = tm[1].Split('=');
				bool inside = window.Length == 2 && to >= Num(window[0]) && to < Num(window[1]);
				if (window.Length == 2 && curve[0][0] == '@')
				{
					Transform bone = transform.Find(curve[0].Substring(1));
					string[] v = curve[1].Trim('(', ')').Split(',');
					if (bone && !Values().rest.ContainsKey(bone)) Values().rest[bone] = bone.localPosition;
					if (bone) bone.localPosition = Values().rest[bone] + (inside ? new Vector3(Num(v[0]), Num(v[1]), Num(v[2])) : Vector3.zero);
				}
				else if (window.Length == 2)
					Values().values[curve[0]] = inside ? (curve.Length > 1 ? Num(curve[1]) : 1f) : 0f;
				else if (from >= 0f && Num(tm[0]) > from && Num(tm[0]) <= to)
					gameObject.SendMessage(tm[1], null);
			}
		}

		internal override void EngineFrame(float deltaTime)
		{
			Animate(deltaTime);
			Values().ik.Clear();
			Values().weights.Clear();
			inIK = true;
			foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
				if (mb.live && mb.started) Loop.Send(mb, "OnAnimatorIK", 0);
			inIK = false;
		}

		void Animate(float deltaTime)
		{
			if (string.IsNullOrEmpty(states)) return;
			string[] w = Find(null);
			if (playing != null && (w == null || w[0] != playing)) { Curves(Find(playing), -1f, -1f); playing = null; }
			if (w == null) return;
			if (playing == null) { playing = w[0]; played = 0f; }
			state = w[0];
			if (w[w.Length - 1] == "loop" && played >= Num(w[2])) played = 0f;
			Curves(w, played, played += deltaTime * speed);
			if (played >= Num(w[2]) && Values().triggers.Remove(w[1].Split('=')[0])) Values().values[w[1].Split('=')[0]] = 0f;
			string[] after = Find(null);
			if (after == null || after[0] != playing) { Curves(w, -1f, -1f); playing = null; }
		}

		public void SetBool(string name, bool value) { Values().values[name] = value ? 1f : 0f; }

		public bool GetBool(string name) { return Get(name) != 0f; }

		public void SetInteger(string name, int value) { Values().values[name] = value; }

		public int GetInteger(string name) { return (int)Get(name); }

		public float GetFloat(string name) { return Get(name); }

		/// <summary>
		/// The trigger is cleared only when a state whose condition names it reaches its length;
		/// Unity clears a trigger when a transition consumes it.
		/// </summary>
		public void SetTrigger(string name) { Values().values[name] = 1f; Values().triggers.Add(name); }

		/// <summary>
		/// Ignored here; Unity changes the layer's blend weight.
		/// </summary>
		public void SetLayerWeight(int layerIndex, float weight) { }

		/// <summary>
		/// Play and CrossFade only rename the reported state, with no blending, and a matching
		/// entry of states overwrites it on the next frame.
		/// </summary>
		public void Play(string stateName) { state = stateName; }

		public void Play(string stateName, int layer, float normalizedTime) { state = stateName; }

		public void CrossFade(string stateName, float transitionDuration) { state = stateName; }

		public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) { state = stateName; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { name = state }; }

		/// <summary>
		/// Always empty, so IsName is false; Unity reports the target state during a transition.
		/// </summary>
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

		public Vector3 GetIKPosition(AvatarIKGoal goal)
		{
			Vector3 p;
			return Values().ik.TryGetValue(goal, out p) ? p : transform.position;
		}

		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { if (InIKPass()) Values().ik[goal] = goalPosition; }

		public float GetIKPositionWeight(AvatarIKGoal goal)
		{
			float w;
			return Values().weights.TryGetValue(goal, out w) ? w : 0f;
		}

		public void SetIKPositionWeight(AvatarIKGoal goal, float value) { if (InIKPass()) Values().weights[goal] = value; }

		bool InIKPass()
		{
			if (!inIK) Debug.LogError("IK goals and weights can be set only inside OnAnimatorIK");
			return inIK;
		}
	}
}
