namespace UnityThreading
{
    /// <summary>
    /// Numbers are set explicitly, so moving members keeps their values. NeverReorder, at 0, is the
    /// default of an unset field.
    /// </summary>
    public enum TaskSortingSystem
    {
        /// <summary>
        /// the list does not get reordered at all. Thus tasks with lower priority will be executed last, regardless if there are other
        /// tasks with a higher priority that have a lower index in the queue
        /// </summary>
        NeverReorder = 0,

        /// <summary>
        /// the list automatically gets reordered when new tasks are added to the queue. There is if no tasks with a lower priority are
        /// executed before tasks with a higher priority.
        /// </summary>
        ReorderWhenAdded = 1,

        /// <summary>
        /// the list is re-ordered everytime a task is executed. The task with the highest priority will be executed first. Overhead
        /// is minimal if there are not too many queued tasks.
        /// </summary>
        ReorderWhenExecuted = 2
    }
}
