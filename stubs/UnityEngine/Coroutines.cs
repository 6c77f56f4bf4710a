// Stand-in for Unity's coroutines and yield instructions (see README): Coroutine, WaitForSeconds, WWW, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public sealed class WWW
	{
		/// <summary>
		/// Only checks that a local file exists, and texture is always a new 2×2 texture; Unity's
		/// WWW downloads the url's contents.
		/// </summary>
		public WWW(string url)
		{
			this.url = url;
			string path = url.StartsWith("file://") ? url.Substring(7) : url;
			if (!File.Exists(path)) error = "Couldn't open file " + path;
		}

		public string url { get; private set; }
		public string error { get; private set; }
		public Texture2D texture { get { return new Texture2D(2, 2); } }
		public void Dispose() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal static List<Coroutine> all = new List<Coroutine>();
		internal const int Normal = 0, EndOfFrame = 2;

		MonoBehaviour owner;
		IEnumerator routine;
		object wait;
		int waitFrame;
		float until;
		internal bool done;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			all.Add(c);
			c.Step();
			return c;
		}

		internal static void Stop(MonoBehaviour owner)
		{
			foreach (Coroutine c in all)
				if (ReferenceEquals(c.owner, owner)) c.done = true;
		}

		void Step()
		{
			try {
				if (!routine.MoveNext()) { done = true; return; }
			} catch (Exception e) {
				done = true;
				Debug.LogException(e);
				return;
			}
			wait = routine.Current;
			waitFrame = Time.frameCount;
			WaitForSeconds w = wait as WaitForSeconds;
			if (w != null) until = Time.time + w.seconds;
			IEnumerator nested = wait as IEnumerator;
			if (nested != null) wait = Start(owner, nested);
		}

		bool Ready(int phase)
		{
			if (wait is WaitForEndOfFrame) return phase == EndOfFrame;
			if (phase != Normal || Time.frameCount <= waitFrame) return false;
			if (wait is WaitForSeconds) return Time.time >= until;
			if (wait is Coroutine) return ((Coroutine)wait).done;
			if (wait is AsyncOperation) return ((AsyncOperation)wait).isDone;
			return true;
		}

		internal static void Run(int phase)
		{
			foreach (Coroutine c in all.ToArray()) {
				if (c.done) continue;
				if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
				if (c.Ready(phase)) c.Step();
			}
			all.RemoveAll(c => c.done);
		}
	}
}
