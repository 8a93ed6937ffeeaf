// Stand-in for Unity's MonoBehaviour, coroutines and yield instructions: run by Engine.Frame on the calling thread.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }
	public class WaitForSeconds : YieldInstruction { internal float s; public WaitForSeconds(float seconds) { s = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class Coroutine : YieldInstruction { internal Engine.Routine r; }
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		internal float prog;
		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1f : prog; } }
		public bool allowSceneActivation { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, startQueued;
		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartRoutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = Engine.FindMethod(GetType(), methodName, value == null ? -1 : 1);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return Engine.StartRoutine(this, (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }), methodName);
		}
		public void StopCoroutine(IEnumerator routine) { Engine.routines.ForEach(r => { if (r.owner == this && r.root == routine) r.done = true; }); }
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.r.owner == this) routine.r.done = true; }
		public void StopCoroutine(string methodName) { Engine.routines.ForEach(r => { if (r.owner == this && r.method == methodName) r.done = true; }); }
		public void StopAllCoroutines() { Engine.routines.ForEach(r => { if (r.owner == this) r.done = true; }); }

		public void Invoke(string methodName, float time) { Engine.invokes.Add(new Engine.Call { owner = this, method = methodName, due = Time.time + time, rate = -1 }); }
		/// <summary>
		/// Any repeatRate is accepted here, while Unity throws when the rate is not above 0.00001.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.invokes.Add(new Engine.Call { owner = this, method = methodName, due = Time.time + time, rate = repeatRate }); }
		public void CancelInvoke() { Engine.invokes.RemoveAll(c => c.owner == this); }
		public void CancelInvoke(string methodName) { Engine.invokes.RemoveAll(c => c.owner == this && c.method == methodName); }
		public bool IsInvoking() { return Engine.invokes.Exists(c => c.owner == this); }
		public bool IsInvoking(string methodName) { return Engine.invokes.Exists(c => c.owner == this && c.method == methodName); }
	}
}
