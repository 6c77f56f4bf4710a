// Stand-in for Unity's Animator (see README): keeps parameters, the state last played and IK goals; no state machine runs.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

	public class Avatar : Object
	{
		internal Avatar() { }
	}

	public struct AnimatorStateInfo
	{
		internal string name;

		public bool IsName(string name) { return this.name != null && this.name == name; }
	}

	public class Animator : Behaviour
	{
		class Table
		{
			public Animator owner;
			public Dictionary<string, float> values = new Dictionary<string, float>();
			public Dictionary<AvatarIKGoal, Vector3> ik = new Dictionary<AvatarIKGoal, Vector3>();
		}

		Table table;
		string state;
		public float speed = 1f;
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

		public void SetBool(string name, bool value) { Values().values[name] = value ? 1f : 0f; }

		public bool GetBool(string name) { return Get(name) != 0f; }

		public void SetInteger(string name, int value) { Values().values[name] = value; }

		public int GetInteger(string name) { return (int)Get(name); }

		public float GetFloat(string name) { return Get(name); }

		public void SetTrigger(string name) { Values().values[name] = 1f; }

		public void SetLayerWeight(int layerIndex, float weight) { }

		public void Play(string stateName) { state = stateName; }

		public void Play(string stateName, int layer, float normalizedTime) { state = stateName; }

		public void CrossFade(string stateName, float transitionDuration) { state = stateName; }

		public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) { state = stateName; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { name = state }; }

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

		public Vector3 GetIKPosition(AvatarIKGoal goal)
		{
			Vector3 p;
			return Values().ik.TryGetValue(goal, out p) ? p : transform.position;
		}

		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { Values().ik[goal] = goalPosition; }

		public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
	}
}
