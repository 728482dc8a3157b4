/*
 * Wraps the Windows Task Scheduler, through the Microsoft.Win32.TaskScheduler library, to create,
 * find and delete scheduled tasks. Both creation methods first confirm the executable exists with
 * PathIsValid and start from CreateBaseTaskDefinition. They then add a daily trigger and an exec
 * action and register the task in the root folder only if that name is not there already.
 * Exact-name deletion and the existence check look only at the root folder, while substring search
 * walks every folder recursively through GetAllTasks. Errors are logged to MqEventLog and not
 * thrown, so callers get no failure signal beyond ExistTask returning false.
 */
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvoFen
{
    // https://taskscheduler.codeplex.com/
    public class WindowsScheduledTaskHelper
    {
        /// <summary>
        /// Shared starting point for both creation methods; the task name doubles as the
        /// description. S4U logon lets the task run without a stored password whether or not the
        /// user is logged on, and the Highest run level runs it elevated.
        /// </summary>
        private static TaskDefinition CreateBaseTaskDefinition(string taskName)
        {
            TaskDefinition task;
            using (TaskService ts = new TaskService())
                task = ts.NewTask();
            task.RegistrationInfo.Description = taskName;
            task.Principal.LogonType = TaskLogonType.S4U;
            task.Principal.RunLevel = TaskRunLevel.Highest;

            return task;
        }

        /// <summary>
        /// Creates a scheduled task under the root/top node that repeats every given number of minutes.
        /// </summary>
        /// <param name="runEveryMinutes">example, every 5 minutes</param>
        /// <param name="taskName">Task name.</param>
        /// <param name="runCommandPath">Executable path. Example: @"C:\Windows\SysWOW64\cmd.exe"</param>
        /// <param name="runCommandArgument">Examsple in cmd.exe mode, /C c:\test2.bat</param>
        public static void CreateScheduledTask_RunEveryMinutes(string taskName, int runEveryMinutes, string runCommandPath, string runCommandArgument, int wait = 5 )
        {
            try
            {
                // If the executable is missing, PathIsValid logs the path and no task is created.
                if (PathIsValid(runCommandPath))
                {
                    using (TaskService ts = new TaskService())
                    {
                        TaskDefinition td = CreateBaseTaskDefinition(taskName);

                        // A DailyTrigger with interval 1 fires every day, and the repetition below
                        // repeats it through the day. For example, with wait 5 and runEveryMinutes
                        // 15, a call at 10:00 gives runs at 10:05, 10:20, 10:35 and so on for 24
                        // hours, starting again the next day.
                        DailyTrigger dailyTrigger = new DailyTrigger(1);
                        
                        dailyTrigger.StartBoundary = DateTime.Now.AddMinutes(wait);
                        dailyTrigger.Repetition.Interval = TimeSpan.FromMinutes(runEveryMinutes);
                        dailyTrigger.Repetition.Duration = TimeSpan.FromDays(1);

                        //add the trigger
                        td.Triggers.Add(dailyTrigger);

                        ExecAction exeAction = new ExecAction(
                            runCommandPath,
                            runCommandArgument);

                        //add the action
                        td.Actions.Add(exeAction);

                        //register the task
                        if (!ts.RootFolder.Tasks.Exists(taskName))
                        {
                            // When a task with this name already exists, the new definition is
                            // dropped and the old one stays unchanged. To change the interval or
                            // the command, call DeleteScheduledTask first.
                            ts.RootFolder.RegisterTaskDefinition(taskName, td);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }

        /// <summary>
        /// Creates a scheduled task under the root/top node that runs once a day.
        /// </summary>
        /// <param name="taskName">Task name.</param>
        /// <param name="runAtHour">24 hour based</param>
        /// <param name="runAtMinutes"></param>
        /// <param name="runCommandPath">Executable path. Example: @"C:\Windows\SysWOW64\cmd.exe"</param>
        /// <param name="runCommandArgument">Examsple in cmd.exe mode, /C c:\test2.bat</param>
        public static void CreateScheduledTask_RunOnceDaily(string taskName, int runAtHour, int runAtMinutes, string runCommandPath, string runCommandArgument)
        {
            try
            {
                if (PathIsValid(runCommandPath))
                {
                    using (TaskService ts = new TaskService())
                    {

                        TaskDefinition td = CreateBaseTaskDefinition(taskName);
                        DailyTrigger dailyTrigger = new DailyTrigger(1);

                        // Uses today's date with the given clock time; for runAtHour 2 and
                        // runAtMinutes 30 this is today at 02:30:00. An hour outside 0–23 or
                        // minutes outside 0–59 make the DateTime constructor throw, which is
                        // logged, and no task is created.
                        DateTime startTime = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, runAtHour, runAtMinutes, 0);

                        dailyTrigger.StartBoundary = startTime;
                        dailyTrigger.Repetition.Duration = TimeSpan.FromDays(1);

                        //add the trigger
                        td.Triggers.Add(dailyTrigger);

                        ExecAction exeAction = new ExecAction(
                            runCommandPath,
                            runCommandArgument);

                        //add the action
                        td.Actions.Add(exeAction);

                        //register the task
                        if (!ts.RootFolder.Tasks.Exists(taskName))
                        {
                            // Same rule as the repeating variant: an existing task with this name
                            // is left as it is.
                            ts.RootFolder.RegisterTaskDefinition(taskName, td);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }

        public static void DeleteScheduledTaskByNameContains(string phrase)
        {
            try
            {
                // Matches come from every folder, not just the root. The match is a
                // case-insensitive substring, so a short phrase can also remove tasks this helper
                // never created.
                List<Task> matches = WindowsScheduledTaskHelper.FindTasksByNameContains(phrase);
                
                int deletedCount = 0;

                foreach (Task match in matches)
                {
                    // Built only for the log message; the deletion itself uses the task's own
                    // folder and name.
                    string taskFullPath = $"{match.Folder.Path}\\{match.Name}";

                    // The per-task try means one failed deletion is logged and the loop goes on to
                    // the remaining matches.
                    try
                    {
                        match.Folder.DeleteTask(match.Name);
                        MqEventLog.LogInformationDebug("Deleted: " + taskFullPath);
                        deletedCount++;
                    }
                    catch (Exception ex)
                    {
                        MqEventLog.LogError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }

        /// <summary>
        /// Returns an empty list for a null, empty or whitespace phrase. Otherwise it collects
        /// every task in the scheduler and keeps those whose name contains the phrase, ignoring
        /// case; for example, "sync" matches both "DailySync" and "SYNC_job".
        /// </summary>
        public static List<Microsoft.Win32.TaskScheduler.Task> FindTasksByNameContains(string phrase)
        {
            List<Microsoft.Win32.TaskScheduler.Task> matchingTasks = new List<Microsoft.Win32.TaskScheduler.Task>();

            if (!string.IsNullOrWhiteSpace(phrase))
            {
                TaskService ts = new TaskService();
                List<Task> allTasks = GetAllTasks(ts);

                // A null Name makes the lifted comparison null >= 0 evaluate to false, so such
                // tasks are excluded instead of throwing.
                matchingTasks = allTasks.Where(t => t.Name?.IndexOf(phrase, StringComparison.OrdinalIgnoreCase) >= 0).ToList();

                foreach (var match in matchingTasks)
                {
                    MqEventLog.LogInformationDebug("Match: " + match.Folder.Path + "\\" + match.Name);
                }

                MqEventLog.LogInformationDebug($"Total matches for phrase '{phrase}': {matchingTasks.Count}");
            }

            return matchingTasks;
        }

        /// <summary>
        /// Depth-first walk from the root: each folder's own tasks are added before its subfolders
        /// are visited, so the list follows folder nesting order.
        /// </summary>
        private static List<Task> GetAllTasks(TaskService ts)
        {
            List<Task> allTasks = new List<Task>();

            // Start from the root folder
            void Traverse(TaskFolder folder)
            {
                // Add all tasks in this folder
                allTasks.AddRange(folder.Tasks);

                // Recurse into subfolders
                foreach (var subFolder in folder.SubFolders)
                {
                    Traverse(subFolder);
                }
            }

            Traverse(ts.RootFolder);
            return allTasks;
        }

        /// <summary>
        /// Returns true only when MqFileUtils.Exist reports the path exists. Both a missing path
        /// and an exception give false after being logged.
        /// </summary>
        private static bool PathIsValid(string runCommandPath)
        { 
            Boolean isPathValid = false;

            try
            {

                if (MqFileUtils.Exist(runCommandPath))
                {
                    isPathValid = true;
                }
                else
                {
                    MqEventLog.LogError("Path is invalid:" + runCommandPath);
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return isPathValid;
        }

        /// <summary>
        /// Deletes the specificd task. 
        /// </summary>
        /// <param name="taskName"></param>
        public static void DeleteScheduledTask(string taskName)
        {
            try
            {


                using (TaskService ts = new TaskService())
                {
                    // Only the root folder is checked, so a task with this name in a subfolder is
                    // untouched. A missing task is a silent no-op.
                    if (ts.RootFolder.Tasks.Exists(taskName))
                        ts.RootFolder.DeleteTask(taskName);
                }

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }


        /// <summary>
        /// Returns true if task exists.
        /// </summary>
        /// <param name="taskName"></param>
        /// <returns></returns>
        public static Boolean ExistTask(string taskName)
        {
            try
            {

                using (TaskService ts = new TaskService())
                {
                    // Like DeleteScheduledTask, this looks only in the root folder.
                    return ts.RootFolder.Tasks.Exists(taskName);
                }

            }
            catch (Exception ex)
            {
                // Any scheduler error is reported as false, the same as a missing task, so callers
                // cannot tell the two apart; the task name is included in the log entry.
                MqEventLog.LogError($"{ex};Error checking existence of task '{taskName}': {ex.Message}", MqEventLog.EventLogLevel.NormalHighlights);
                return false;
            }
        }
    }
}
