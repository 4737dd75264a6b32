// Stand-in for the TaskScheduler package (which only talks to the Windows Task Scheduler service): registered tasks are kept as files in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    public class TaskService : IDisposable
    {
        public static string StoreFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TaskScheduler");

        public TaskFolder GetFolder(string folderName)
        {
            return new TaskFolder(Path.Combine(StoreFolder, folderName.Trim('\\')));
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
        private readonly string path;

        internal TaskFolder(string path)
        {
            this.path = path;
        }

        public IEnumerable<Task> Tasks
        {
            get { return Directory.Exists(path) ? Directory.GetFiles(path).Select(f => new Task { Name = Path.GetFileName(f) }) : Enumerable.Empty<Task>(); }
        }

        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            Directory.CreateDirectory(this.path);
            // The file keeps only the description, each trigger's type name and each action's
            // text, not the full definition the Task Scheduler service would store.
            File.WriteAllLines(Path.Combine(this.path, path), new[] { definition.RegistrationInfo.Description }
                .Concat(definition.Triggers.Select(t => t.GetType().Name))
                .Concat(definition.Actions.Select(a => a.ToString())));
            return new Task { Name = path };
        }

        public void DeleteTask(string name, bool exceptionOnNotExists = true)
        {
            string file = Path.Combine(path, name);
            if (!File.Exists(file) && exceptionOnNotExists)
            {
                throw new FileNotFoundException("The task does not exist.", name);
            }
            File.Delete(file);
        }
    }

    public class Task
    {
        public string Name { get; internal set; }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public List<Trigger> Triggers { get; } = new List<Trigger>();
        public List<Action> Actions { get; } = new List<Action>();
    }

    public class RegistrationInfo
    {
        public string Description { get; set; }
    }

    public abstract class Trigger
    {
    }

    public class LogonTrigger : Trigger
    {
    }

    public abstract class Action
    {
    }

    public class ExecAction : Action
    {
        private readonly string command;

        public ExecAction(string path, string arguments = null, string workingDirectory = null)
        {
            // The workingDirectory argument is ignored, unlike the library's ExecAction, which
            // keeps it as its WorkingDirectory property.
            command = "Exec " + path + " " + arguments;
        }

        public override string ToString()
        {
            return command;
        }
    }
}
