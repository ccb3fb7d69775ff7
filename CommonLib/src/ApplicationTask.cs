using System;

namespace CommonLib
{
    /// <summary>
    /// A task an application can run, identified by its ID and by the name given after /Task on the command line.
    /// </summary>
    public class ApplicationTask
    {
        public ApplicationTask()
        {
        }

        public ApplicationTask(int id, string name)
        {
            ID = id;
            Argument = name;
        }

        public int ID { get; }

        public virtual bool IsValid => ID != 0;

        /// <summary>
        /// The task's word on the command line.
        /// </summary>
        public string Argument { get; }

        public bool IsArgument(string arg) => Argument != null && string.Equals(Argument, arg, StringComparison.OrdinalIgnoreCase);
    }
}
