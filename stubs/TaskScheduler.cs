// Plain stand-in for the Windows Task Scheduler (the TaskScheduler package only wraps its COM
// service, which does not exist here). The types WindowsScheduledTaskHelper uses; tasks are kept
// by the stand-in for the life of the process and are never run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskLogonType { None, Password, S4U, InteractiveToken }
    public enum TaskRunLevel { LUA, Highest }
    public enum TaskState { Unknown, Disabled, Queued, Ready, Running }

    public class TaskService : IDisposable
    {
        private static readonly TaskFolder _rootFolder = new TaskFolder("\\");

        public TaskFolder RootFolder
        {
            get { return _rootFolder; }
        }

        public TaskDefinition NewTask()
        {
            return new TaskDefinition();
        }

        public void Dispose()
        {
        }
    }

    public class TaskFolder
    {
        internal TaskFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public TaskCollection Tasks { get; } = new TaskCollection();

        public List<TaskFolder> SubFolders { get; } = new List<TaskFolder>();

        /// <summary>
        /// Adds the task, or replaces the definition of one with the same name.
        /// </summary>
        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            Tasks.Remove(path);
            // The task keeps the very TaskDefinition passed in, so changing that object after
            // registering also changes the registered task here; in the library, registering
            // copies the definition into the Task Scheduler service, and later changes to the
            // object take effect only when it is registered again.
            var task = new Task(this, path, definition);
            Tasks.Add(task);
            return task;
        }

        public void DeleteTask(string name)
        {
            if (!Tasks.Remove(name))
            {
                throw new System.IO.FileNotFoundException("The task does not exist: " + name);
            }
        }
    }

    public class TaskCollection : IEnumerable<Task>
    {
        private readonly List<Task> _tasks = new List<Task>();

        public bool Exists(string taskName)
        {
            return _tasks.Any(t => string.Equals(t.Name, taskName, StringComparison.OrdinalIgnoreCase));
        }

        internal void Add(Task task)
        {
            _tasks.Add(task);
        }

        internal bool Remove(string taskName)
        {
            return _tasks.RemoveAll(t => string.Equals(t.Name, taskName, StringComparison.OrdinalIgnoreCase)) > 0;
        }

        public IEnumerator<Task> GetEnumerator()
        {
            return _tasks.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Task
    {
        internal Task(TaskFolder folder, string name, TaskDefinition definition)
        {
            Folder = folder;
            Name = name;
            Definition = definition;
        }

        public string Name { get; }

        public TaskFolder Folder { get; }

        public TaskDefinition Definition { get; }

        public bool Enabled
        {
            get { return Definition.Settings.Enabled; }
            set { Definition.Settings.Enabled = value; }
        }

        /// <summary>
        /// Tasks are never run by the stand-in, so a task is Ready or Disabled.
        /// </summary>
        public TaskState State
        {
            get { return Enabled ? TaskState.Ready : TaskState.Disabled; }
        }

        /// <summary>
        /// The body is empty because no task is ever run here; the library's Stop ends the running
        /// instances of the task.
        /// </summary>
        public void Stop()
        {
        }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public TaskPrincipal Principal { get; } = new TaskPrincipal();
        public TaskSettings Settings { get; } = new TaskSettings();
        public List<DailyTrigger> Triggers { get; } = new List<DailyTrigger>();
        public List<ExecAction> Actions { get; } = new List<ExecAction>();
    }

    public class RegistrationInfo
    {
        public string Description { get; set; }
    }

    public class TaskPrincipal
    {
        public TaskLogonType LogonType { get; set; }
        public TaskRunLevel RunLevel { get; set; }
    }

    public class TaskSettings
    {
        public bool Enabled { get; set; } = true;
    }

    public class RepetitionPattern
    {
        public TimeSpan Interval { get; set; }
        public TimeSpan Duration { get; set; }
    }

    public class DailyTrigger
    {
        public short DaysInterval { get; set; } = 1;
        public DateTime StartBoundary { get; set; }
        public RepetitionPattern Repetition { get; } = new RepetitionPattern();
    }

    public class ExecAction
    {
        public ExecAction(string path, string arguments = null, string workingDirectory = null)
        {
            Path = path;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
        }

        public string Path { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
    }
}
