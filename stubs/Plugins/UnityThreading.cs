// Stand-in for the missing parts of the threading helper (ThreadBase, TaskBase, Dispatcher), written for this project from its callers in src/UnityThreading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityThreading
{
	/// <summary>
	/// A thread whose work is the enumerator returned by Do, stepped to its end.
	/// </summary>
	public abstract class ThreadBase
	{
		/// <summary>
		/// The dispatcher is accepted for the callers' signature; this stand-in does not use it.
		/// </summary>
		public ThreadBase(Dispatcher targetDispatcher, bool autoStartThread)
		{
			if (autoStartThread)
				Start();
		}

		/// <summary>
		/// Runs Do on a new background thread and steps the enumerator it returns to its end.
		/// </summary>
		public void Start()
		{
			Thread thread = new Thread(() =>
			{
				IEnumerator enumerator = Do();
				while (enumerator != null && enumerator.MoveNext())
				{
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		protected abstract IEnumerator Do();
	}

	/// <summary>
	/// Work that a dispatcher executes once; other threads can wait for it to end.
	/// </summary>
	public abstract class TaskBase
	{
		private readonly ManualResetEvent endedEvent = new ManualResetEvent(false);
		private volatile bool hasEnded;
		private volatile bool isSucceeded;

		/// <summary>
		/// True once Do has returned or thrown.
		/// </summary>
		public bool HasEnded
		{
			get { return hasEnded; }
		}

		/// <summary>
		/// True when the task has ended and Do did not throw.
		/// </summary>
		public bool IsSucceeded
		{
			get { return isSucceeded; }
		}

		protected abstract IEnumerator Do();

		/// <summary>
		/// Called by the dispatcher: runs Do, steps the enumerator it returns (if any) to its end, then marks the task ended.
		/// </summary>
		internal void Run()
		{
			try
			{
				IEnumerator enumerator = Do();
				while (enumerator != null && enumerator.MoveNext())
				{
				}
				isSucceeded = true;
			}
			catch (Exception)
			{
				isSucceeded = false;
			}
			finally
			{
				hasEnded = true;
				endedEvent.Set();
			}
		}

		/// <summary>
		/// Blocks the calling thread till the task has ended.
		/// </summary>
		public void Wait()
		{
			endedEvent.WaitOne();
		}

		/// <summary>
		/// Blocks the calling thread till the task has ended or the time is out.
		/// </summary>
		public void WaitForSeconds(float seconds)
		{
			endedEvent.WaitOne(TimeSpan.FromSeconds(seconds));
		}

		/// <summary>
		/// Waits till the task has ended. A task without a result gives default(TResult).
		/// </summary>
		public virtual TResult Wait<TResult>()
		{
			Wait();
			return default(TResult);
		}

		public virtual TResult WaitForSeconds<TResult>(float seconds)
		{
			return WaitForSeconds<TResult>(seconds, default(TResult));
		}

		/// <summary>
		/// Waits till the task has ended or the time is out. A task without a result gives defaultReturnValue.
		/// </summary>
		public virtual TResult WaitForSeconds<TResult>(float seconds, TResult defaultReturnValue)
		{
			WaitForSeconds(seconds);
			return defaultReturnValue;
		}
	}

	/// <summary>
	/// Queues tasks handed to it from any thread and executes them when ProcessTasks is called.
	/// </summary>
	public class Dispatcher
	{
		[ThreadStatic]
		private static Dispatcher current;

		private readonly Queue<TaskBase> tasks = new Queue<TaskBase>();

		/// <summary>
		/// The dispatcher of the calling thread; created on first use.
		/// </summary>
		public static Dispatcher Current
		{
			get
			{
				if (current == null)
					current = new Dispatcher();
				return current;
			}
		}

		/// <summary>
		/// Queues the task; it runs on the thread that next calls ProcessTasks.
		/// </summary>
		public void Dispatch(TaskBase task)
		{
			lock (tasks)
			{
				tasks.Enqueue(task);
			}
		}

		/// <summary>
		/// Executes the queued tasks, in order, on the calling thread.
		/// </summary>
		public void ProcessTasks()
		{
			while (true)
			{
				TaskBase task;
				lock (tasks)
				{
					if (tasks.Count == 0)
						return;
					task = tasks.Dequeue();
				}
				task.Run();
			}
		}
	}
}
