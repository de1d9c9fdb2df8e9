using System;
using System.Collections;

namespace UnityThreading
{
    /// <summary>
    /// Represents a task which gets executed by a dispatcher.
    /// </summary>
	public class Task : TaskBase
	{
		/// <summary>
		/// Do runs the whole action in one call and returns no enumerator.
		/// </summary>
		private Action action;

        /// <summary>
        /// Constructs a new task with the specified action.
        /// </summary>
        /// <param name="action">The action which should be executed.</param>
		public Task(Action action)
		{
			this.action = action;
		}
		
        /// <summary>
        /// The code to execute.
        /// </summary>
        /// <returns>Returns always null.</returns>
		protected override IEnumerator Do()
		{
			action();

			return null;
		}
	}

    /// <summary>
    /// Represents a task with a return value which gets executed by a dispatcher.
    /// </summary>
    /// <typeparam name="T">The type of the return value.</typeparam>
    public class Task<T> : TaskBase
    {
        /// <summary>
        /// result is set only when function returns. If function throws, result keeps default(T).
        /// </summary>
        private Func<T> function;
        private T result;

        /// <summary>
        /// Constructs a new task with the specified function.
        /// </summary>
        /// <param name="function">The function which should be executed.</param>
        public Task(Func<T> function)
        {
            this.function = function;
        }

        /// <summary>
        /// The code to execute.
        /// </summary>
        /// <returns>Returns always null.</returns>
        protected override IEnumerator Do()
        {
            result = function();

            return null;
        }

        /// <summary>
        /// Blocks the calling thread and waits till the task is finished.
        /// </summary>
        /// <typeparam name="TResult">The type of the expected return value.</typeparam>
        /// <returns>The result of the task.</returns>
        public override TResult Wait<TResult>()
        {
            // Blocks through Result. The cast through object throws InvalidCastException unless
            // TResult matches the stored value's type; for example, a Task<int> cannot be read as
            // long.
            return (TResult)(Object)Result;
        }

        public override TResult WaitForSeconds<TResult>(float seconds)
        {
            return WaitForSeconds<TResult>(seconds, default(TResult));
        }

        public override TResult WaitForSeconds<TResult>(float seconds, TResult defaultReturnValue)
        {
            // Returns defaultReturnValue both when the time runs out and when the task ended
            // without success.
            if (!HasEnded)
            {
                WaitForSeconds(seconds);
            }

            if (IsSucceeded)
            {
                return (TResult)(Object)result;    
            }

            return defaultReturnValue;
        }

        /// <summary>
        /// Gets the result of the task. Blocks the calling thread till the task is finished.
        /// </summary>
        public T Result
        {
            get
            {
                if (!HasEnded)
                {
                    Wait();
                }

                // Once the task has ended this returns without waiting. A failed task yields
                // default(T).
                return result;
            }
        }
    }
}
