// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		internal List<Delegate> listeners = new List<Delegate>();

		protected void Add(Delegate call) { listeners.Add(call); }
		protected void Remove(Delegate call) { listeners.Remove(call); }
		protected Delegate[] Calls() { return listeners.ToArray(); }

		// A copy for an instantiated object: the same listeners, its own list; a listener on an object
		// of the copied tree calls the clone's (as Unity maps a persistent call's target into the clone).
		internal UnityEventBase Copy(Func<object, object> map)
		{
			UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			copy.listeners = listeners.ConvertAll(d => d.Target is Object o && map(o) != o ? Delegate.CreateDelegate(d.GetType(), map(o), d.Method) : d);
			return copy;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke()
		{
			foreach (UnityAction call in Calls())
				call();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in Calls())
				call(arg0);
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (UnityAction<T0, T1> call in Calls())
				call(arg0, arg1);
		}
	}
}
