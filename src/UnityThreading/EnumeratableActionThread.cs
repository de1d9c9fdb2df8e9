using System;
using System.Collections;

namespace UnityThreading
{
    /// <summary>
    /// Runs the supplied function as this thread's work and passes it this thread, so the work can
    /// read its own thread state.
    /// </summary>
    public class EnumeratableActionThread : ThreadBase
    {
		/// <summary>
        /// the action to perform
        /// </summary>
        private Func<ThreadBase, IEnumerator> enumeratableAction;

		/// <summary>
        /// initializes the thread with the specified action
        /// </summary>
        public EnumeratableActionThread(Func<ThreadBase, IEnumerator> enumeratableAction)
            : this(enumeratableAction, true)
        { }

        /// <summary>
        /// initializes the thread with the specified action
        /// </summary>
		public EnumeratableActionThread(Func<ThreadBase, IEnumerator> enumeratableAction, bool autoStartThread)
            : base(Dispatcher.Current, false)
        {
			this.enumeratableAction = enumeratableAction;

            // The action is stored before Start, so Do never runs with it unset.
            if (autoStartThread)
                this.Start();
        }

		/// <summary>
        /// this is where the actual task is being performed. You can change it
        /// if you want to inherit the ThreadBase class and define the DoWork method yourself.
        /// </summary>
        protected override IEnumerator Do()
        {
			// Called on each run of Do; a null action throws here.
			return enumeratableAction (this);
        }
    }
}
