// Stand-in of the game framework: watcher, DB (JSON files) and plain server components.
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace ET.Server
{
    public class WatcherComponent : Entity
    {
        public Dictionary<int, Process> Processes = new Dictionary<int, Process>();
        public List<PosixSignalRegistration> Signals = new List<PosixSignalRegistration>();
    }

    public static class WatcherComponentSystem
    {
        public class WatcherComponentDestroySystem : DestroySystem<WatcherComponent>
        {
            protected override void Destroy(WatcherComponent self)
            {
                self.KillAll();
            }
        }

        // Starts this program once per process of this machine; the children end with the watcher.
        public static void Start(this WatcherComponent self, int createScenes = 0)
        {
            StartMachineConfig machine = WatcherHelper.GetThisMachineConfig();
            string exe = Environment.ProcessPath;
            string prefix = Path.GetFileNameWithoutExtension(exe) == "dotnet" ? $"\"{Assembly.GetEntryAssembly().Location}\" " : "";
            foreach (StartProcessConfig config in StartProcessConfigCategory.Instance.GetAll().Values.Where(c => c.MachineId == machine.Id))
            {
                string args = $"{prefix}--AppType=AllServer --Process={config.Id} --CreateScenes={createScenes} --Console={Options.Instance.Console}";
                Log.Info($"watcher start: {exe} {args}");
                self.Processes[config.Id] = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false });
            }
            AppDomain.CurrentDomain.ProcessExit += (_, _) => self.KillAll();
            foreach (PosixSignal signal in new[] { PosixSignal.SIGTERM, PosixSignal.SIGINT, PosixSignal.SIGHUP })
            {
                self.Signals.Add(PosixSignalRegistration.Create(signal, _ => self.KillAll()));
            }
        }

        private static void KillAll(this WatcherComponent self)
        {
            foreach (Process process in self.Processes.Values)
            {
                try
                {
                    process.Kill(true);
                }
                catch (Exception)
                {
                    // Already ended.
                }
            }
        }
    }

    public class DBManagerComponent : Entity
    {
        public static DBManagerComponent Instance;
        public Dictionary<int, DBComponent> DBComponents = new Dictionary<int, DBComponent>();
    }

    // One zone's database: JSON files under DB/<zone>/.
    public class DBComponent : Entity
    {
        public int Zone;
    }

    public static class DBManagerComponentSystem
    {
        public class DBManagerComponentAwakeSystem : AwakeSystem<DBManagerComponent>
        {
            protected override void Awake(DBManagerComponent self)
            {
                DBManagerComponent.Instance = self;
            }
        }

        public class DBManagerComponentDestroySystem : DestroySystem<DBManagerComponent>
        {
            protected override void Destroy(DBManagerComponent self)
            {
                DBManagerComponent.Instance = null;
            }
        }

        public static DBComponent GetZoneDB(this DBManagerComponent self, int zone)
        {
            if (!self.DBComponents.TryGetValue(zone, out DBComponent db))
            {
                db = self.AddChild<DBComponent>();
                db.Zone = zone;
                self.DBComponents[zone] = db;
            }
            return db;
        }
    }

    public static class DBComponentSystem
    {
        // Writes DB/<zone>/<Type>/<Id>.json under the current directory.
        public static ETTask Save<T>(this DBComponent self, T entity) where T : Entity
        {
            // Each call writes the whole entity as indented JSON to a file and returns an already
            // completed task; the real ET DBComponent saves to a MongoDB collection instead.
            string dir = Path.Combine("DB", self.Zone.ToString(), entity.GetType().Name);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, $"{entity.Id}.json"), JsonConvert.SerializeObject(entity, Formatting.Indented));
            return ETTask.CompletedTask;
        }

        public static ETTask Save<T>(this DBComponent self, long taskId, T entity) where T : Entity
        {
            // The taskId is ignored in this stub; in ET it keys a coroutine lock so that saves
            // under the same id run one at a time.
            return self.Save(entity);
        }
    }

    public class ServerSceneManagerComponent : Entity
    {
        public static ServerSceneManagerComponent Instance;
    }

    public static class ServerSceneManagerComponentSystem
    {
        public class ServerSceneManagerComponentAwakeSystem : AwakeSystem<ServerSceneManagerComponent>
        {
            protected override void Awake(ServerSceneManagerComponent self)
            {
                ServerSceneManagerComponent.Instance = self;
            }
        }
    }

    public class ConsoleComponent : Entity
    {
    }

    public class AIDispatcherComponent : Entity
    {
    }

    public class LocationComponent : Entity
    {
    }

    public class RobotCaseComponent : Entity
    {
    }

    public class RobotCase : Entity
    {
    }

    public abstract class ARobotCase
    {
        protected abstract ETTask Run(RobotCase robotCase);
    }
}
