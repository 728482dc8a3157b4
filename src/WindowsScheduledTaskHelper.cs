/*
 * Manages Windows Task Scheduler tasks through the TaskScheduler managed wrapper: creating tasks
 * that run a command every N minutes or once a day, and stopping, disabling, re-enabling, deleting
 * and looking up tasks. Most lookups go through FindTasksByNameContains, which walks every folder
 * from the root via GetAllTasks and matches names by case-insensitive substring, so one phrase can
 * hit several tasks in any folder. The phrases come from GetListOfKnownTasks, a fixed list per
 * TaskGeneration, which TurnoffTasks extends with tasks whose actions point under the tools
 * folder. Creation and the exact-name checks work only on the root folder, and most public methods
 * log exceptions to MqEventLog instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32.TaskScheduler;

namespace SolvoFen
{
    public class WindowsScheduledTaskHelper
    {
        /// <summary>
        /// Keys into the lists in GetListOfKnownTasks; SP12 has no entry there, so it yields an
        /// empty list and ReEnableTask(SP12) changes nothing.
        /// </summary>
        public enum TaskGeneration { SP10 = 10, SP11 = 11, SP12 = 12 }
        /// <summary>
        /// Only the SP10 and Delete pair changes what GetListOfKnownTasks returns; TurnOff returns
        /// the full list.
        /// </summary>
        public enum TaskAction { TurnOff = 0, Delete = 1 }
        /// <summary>
        /// Sets the settings every new task shares: description equal to the name, S4U logon so it
        /// runs whether or not the user is logged on without a stored password, and highest run
        /// level. The TaskService used to create the definition is disposed at once; registration
        /// happens later through another service.
        /// </summary>
        private static TaskDefinition CreateBaseTaskDefinition(string taskName)
        {
            TaskDefinition td;
            using (var taskService = new TaskService())
                td = taskService.NewTask();
            td.RegistrationInfo.Description = taskName;
            td.Principal.LogonType = TaskLogonType.S4U;
            td.Principal.RunLevel = TaskRunLevel.Highest;
            return td;
        }

        public static void TurnoffTasks()
        {
            try
            {
                // This always uses the SP10 list, whatever generation is installed.
                var generation = TaskGeneration.SP10;
                var action = TaskAction.TurnOff;
                var tasks = GetListOfKnownTasks(generation, action);
                // Passing the known list makes GetAllTasksFolder return only extra names, so the
                // appended names do not repeat known ones exactly.
                var tasksInFolder = GetAllTasksFolder(BRAVOVIOInstallationPaths.ToolsFolder(), tasks);
                foreach (var task in tasksInFolder)
                    tasks.Add(task);

                // Each name is a substring phrase, so one name can turn off several tasks, and a
                // task matched by two names is processed once for each.
                foreach (var item in tasks)
                {
                    var relevantTasks = FindTasksByNameContains(item);
                    foreach (var task in relevantTasks)
                    {
                        TurnOffOneTask(task);
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }

        public static void TurnOffOneTask(Task task)
        {
            try
            {
                // A running instance is stopped first because disabling only blocks future
                // triggers.
                if (task.State == TaskState.Running)
                {
                    task.Stop();
                }

                task.Enabled = false;
                MqEventLog.LogInformationDebug($"Stop and Disable:{task.Name}");
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }

        /// <summary>
        /// Re-enables only the tasks matched through the fixed generation list: tasks that
        /// TurnoffTasks found by folder stay disabled, and stopped runs are not restarted.
        /// </summary>
        public static void ReEnableTask(TaskGeneration taskGeneration)
        {
            try
            {
                var tasks = GetListOfKnownTasks(taskGeneration, TaskAction.TurnOff);
                foreach (var item in tasks)
                {
                    var relevantTasks = FindTasksByNameContains(item);
                    foreach (var task in relevantTasks)
                    {
                        task.Enabled = true;
                        MqEventLog.LogInformationDebug($"Re-enabled:{item}");
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }
        /// <summary>
        /// Returns names of tasks that are not already in tasks and whose exec actions reference
        /// folder; the input list itself is not changed. The membership check is exact and
        /// case-sensitive, unlike the later substring matching.
        /// </summary>
        static List<string> GetAllTasksFolder(string folder, List<string> tasks = null)
        {
            if (tasks == null)
            {
                tasks = new List<string>();
            }
            var filterTasks = new List<string>();
            using (var taskService = new TaskService())
            {
                var allTasks = GetAllTasks(taskService);
                foreach (var task in allTasks)
                {
                    //Check If is known on the tasks list
                    if (!tasks.Exists((t) => { return t.Equals(task.Name); }))
                    {
                        // A null Definition or Actions counts as having no actions; only
                        // ExecAction entries are checked, and the first match is enough.
                        var execActions = task.Definition?.Actions?.OfType<ExecAction>() ?? Enumerable.Empty<ExecAction>();
                        foreach (var execAction in execActions)
                        {
                            if (ActionRunsUnderFolder(execAction, folder))
                            {
                                filterTasks.Add(task.Name);
                                break;
                            }
                        }
                    }
                }
            }
            return filterTasks;
        }

        /// <summary>
        /// Plain case-sensitive substring test on the executable path or the working directory;
        /// e.g. folder C:\Tools matches C:\Tools\x.exe and also C:\Tools2\y.exe.
        /// </summary>
        static bool ActionRunsUnderFolder(ExecAction action, string folder)
        {
            bool runsUnderFolder = false;
            if (action.Path != null && action.Path.Contains(folder))
            {
                runsUnderFolder = true;
            }

            if (action.WorkingDirectory != null && action.WorkingDirectory.Contains(folder))
            {
                runsUnderFolder = true;
            }
            return runsUnderFolder;
        }

        /// <summary>
        /// Nothing is created if runCommandPath does not exist. A task whose name already exists in
        /// the root folder is left as it is, so its old schedule and settings remain.
        /// </summary>
        public static void CreateScheduledTask_RunEveryMinutes(string taskName, int runEveryMinutes, string runCommandPath, string runCommandArgument, bool enable, int wait = 5)
        {
            try
            {
                if (PathIsValid(runCommandPath))
                {
                    using (TaskService taskService = new TaskService())
                    {
                        TaskDefinition td = CreateBaseTaskDefinition(taskName);
                        td.Settings.Enabled = enable;
                        //Trigger
                        var trigger = new DailyTrigger { DaysInterval = 1 }; //1=every Day;
                        // First run is wait minutes from now; e.g. called at 09:58 with wait 5 and
                        // runEveryMinutes 3, it fires at 10:03, 10:06 and so on for 24 hours, and
                        // the daily trigger starts the cycle again at 10:03 the next day.
                        var startAt = DateTime.Now.AddMinutes(wait);
                        trigger.StartBoundary = startAt;
                        trigger.Repetition.Interval = TimeSpan.FromMinutes(runEveryMinutes);
                        trigger.Repetition.Duration = TimeSpan.FromDays(1);
                        td.Triggers.Add(trigger);
                        //Action
                        td.Actions.Add(new ExecAction(runCommandPath, runCommandArgument));
                        if (!taskService.RootFolder.Tasks.Exists(taskName))
                        {
                            taskService.RootFolder.RegisterTaskDefinition(taskName, td);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
            }
        }

        /// <summary>
        /// Fresh lists are built on each call, so callers can change the returned list, as
        /// TurnoffTasks does when it appends, without affecting later calls.
        /// </summary>
        public static List<string> GetListOfKnownTasks(TaskGeneration generation = TaskGeneration.SP10, TaskAction action = TaskAction.TurnOff)
        {
            var lists = new Dictionary<TaskGeneration, List<string>>
            {
                { TaskGeneration.SP10, new List<string>(){"Run Send Mail every 3 minutes", "Sync All Azure Assets", "Sync All Azure Users", "Sync All Excel Assets", "Sync All Excel Users", "Sync All Google Assets", "Sync All Google Users", "Sync All JAMF Assets", "Sync Google Users", "Sync New Google Assets", "Import Assets From Excel", "Import Users From Excel", "Mail Sender", "Run Jamf every 24 hours", "Evaluate notifications", "Sync Warranties", "VZ Temporary Daily Setup", "OnSave Fixes", "Health-Monitor", "Warranties Sync", "Task to Sync Warranties", "Execute External Actions"} },
                { TaskGeneration.SP11, new List<string>(){"Mail Sender", "Eval Notifications", "Sync All Excel Assets", "Sync All Excel Users", "Sync All JAMF Assets", "Eval Notifications", "Sync All Google Users", "Sync New Google Assets", "Sync All Google Assets", "Sync All Azure Users", "Sync All Azure Assets", "Health-Monitor", "Sync Warranties", "Task to Sync Warranties", "Warranties Sync", "Execute External Actions"} }
            };
            // A generation with no entry, such as SP12, gets an empty list rather than null.
            lists.TryGetValue(generation, out var returnValue);
            if (returnValue == null) returnValue = new List<string>();
            if (generation == TaskGeneration.SP10 && action == TaskAction.Delete)
            {
                // For deletion the SP10 list drops Health-Monitor and Sync Warranties, so those
                // two exact names are not used as delete phrases.
                returnValue.RemoveAll(t => t.Equals("Health-Monitor", StringComparison.OrdinalIgnoreCase) || t.Equals("Sync Warranties", StringComparison.OrdinalIgnoreCase));
            }

            return returnValue;
        }

        /// <summary>
        /// Deletes every task in any folder whose name contains phrase, and a blank phrase deletes
        /// nothing. Each deletion has its own try, so one failure does not stop the others.
        /// </summary>
        public static void DeleteScheduledTaskByNameContains(string phrase)
        {
            try
            {
                var matchedTasks = FindTasksByNameContains(phrase);

                foreach (var task in matchedTasks)
                {
                    // The full path is built before deletion, for the log line that follows it.
                    var fullPath = $@"{task.Folder.Path}\{task.Name}";
                    try
                    {
                        task.Folder.DeleteTask(task.Name);
                        MqEventLog.LogInformationDebug($"Deleted: {fullPath}");
                    }
                    catch (Exception ex)
                    {
                        MqEventLog.LogError(ex);
                    }
                }
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
            }
        }
        /// <summary>
        /// A blank phrase returns an empty list without querying the scheduler. Tasks with a null
        /// name are excluded because the lifted comparison null &gt;= 0 is false.
        /// </summary>
        public static List<Task> FindTasksByNameContains(string phrase)
        {
            List<Task> matchedTasks = new List<Task>();

            if (!string.IsNullOrWhiteSpace(phrase))
            {
                var ts = new TaskService();
                var allTasks = GetAllTasks(ts);
                matchedTasks = allTasks.Where(t => t.Name?.IndexOf(phrase, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                foreach (var matchedTask in matchedTasks)
                {
                    MqEventLog.LogInformationDebug($"Match: {matchedTask.Folder.Path}\\{matchedTask.Name}");
                }
                MqEventLog.LogInformationDebug($"Total matches for phrase '{phrase}': {matchedTasks.Count}");

            }
            return matchedTasks;
        }

        /// <summary>
        /// Depth-first walk from the root that collects each folder's tasks before recursing into
        /// its subfolders.
        /// </summary>
        private static List<Task> GetAllTasks(TaskService ts)
        {
            var list = new List<Task>();
            void Traverse(TaskFolder folder)
            {
                list.AddRange(folder.Tasks);
                foreach (var sf in folder.SubFolders) Traverse(sf);
            }
            Traverse(ts.RootFolder);
            return list;
        }

        /// <summary>
        /// Returns false, and logs, when the file is missing or the check throws; both create
        /// methods then skip registration without any further error.
        /// </summary>
        private static bool PathIsValid(string runCommandPath)
        {
            bool isValid = false;
            try
            {
                if (MqFileUtils.Exist(runCommandPath))
                {
                    isValid = true;
                }
                else
                {
                    MqEventLog.LogError($"Path is invalid:{runCommandPath}");
                }
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
            }

            return isValid;
        }

        /// <summary>
        /// Follows the same flow as CreateScheduledTask_RunEveryMinutes but fires once a day at
        /// runAtHour:runAtMinutes, and the task is created disabled unless enable is set.
        /// </summary>
        public static void CreateScheduledTask_RunOnceDaily(string taskName, int runAtHour, int runAtMinutes, string runCommandPath, string runCommandArgument, bool enable = false)
        {
            try
            {
                if (PathIsValid(runCommandPath))
                {
                    using (TaskService taskService = new TaskService())
                    {
                        TaskDefinition td = CreateBaseTaskDefinition(taskName);
                        td.Settings.Enabled = enable;
                        //Trigger
                        var trigger = new DailyTrigger { DaysInterval = 1 }; //1=every Day;
                        // The start is today at the given time even if that time has passed; e.g.
                        // called at 15:00 with 02:30, the next daily occurrence is tomorrow at
                        // 02:30. An hour or minute out of range throws here and is logged.
                        var startAt = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, runAtHour, runAtMinutes, 0);
                        trigger.StartBoundary = startAt;
                        trigger.Repetition.Duration = TimeSpan.FromDays(1);
                        td.Triggers.Add(trigger);
                        //Action
                        td.Actions.Add(new ExecAction(runCommandPath, runCommandArgument));

                        if (!taskService.RootFolder.Tasks.Exists(taskName))
                        {
                            taskService.RootFolder.RegisterTaskDefinition(taskName, td);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
            }
        }

        /// <summary>
        /// Matches the exact name in the root folder only; a task that does not exist is ignored
        /// without a log entry.
        /// </summary>
        public static void DeleteScheduledTask(string taskName)
        {
            try
            {
                using (TaskService taskService = new TaskService())
                {
                    if (taskService.RootFolder.Tasks.Exists(taskName))
                    {
                        taskService.RootFolder.DeleteTask(taskName);
                    }
                }
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
            }
        }

        /// <summary>
        /// Checks the exact name in the root folder only, so tasks in subfolders are not seen. It
        /// returns false when the scheduler query throws, so false does not prove the task is
        /// absent.
        /// </summary>
        public static bool ExistTask(string taskName)
        {
            try
            {
                using (TaskService taskService = new TaskService())
                {
                    return taskService.RootFolder.Tasks.Exists(taskName);
                }
            }
            catch (Exception e)
            {
                MqEventLog.LogError(
                    $"{e};Error checking existence of task '{taskName}': {e.Message}",
                    MqEventLog.EventLogLevel.NormalHighlights);
                return false;
            }
        }
    }
}
