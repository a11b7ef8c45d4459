// Stand-in of the game framework: options, config tables, start configs, small helpers.
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace ET
{
    public enum AppType
    {
        AllServer,
        Watcher,
    }

    public class Options
    {
        public static Options Instance = new Options();

        public AppType AppType { get; set; } = AppType.AllServer;
        public int Process { get; set; } = 1;
        public int CreateScenes { get; set; }
        public int Console { get; set; }

        // --Name=value; unknown names are ignored.
        public static Options Parse(string[] args)
        {
            // Parses --Name=value by hand, matching property names case-insensitively and
            // converting with Convert.ChangeType, so a non-numeric value for an int option throws;
            // ET itself parses its Options with the CommandLine library.
            Options options = new Options();
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                if (!arg.StartsWith("--") || eq < 0)
                {
                    continue;
                }
                PropertyInfo p = typeof(Options).GetProperty(arg[2..eq], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                string value = arg[(eq + 1)..];
                p?.SetValue(options, p.PropertyType.IsEnum ? Enum.Parse(p.PropertyType, value, true) : Convert.ChangeType(value, p.PropertyType));
            }
            return options;
        }
    }

    public interface IConfig
    {
        int Id { get; }
    }

    public abstract class ConfigSingleton<T> where T : ConfigSingleton<T>, new()
    {
        private static T instance;

        // Loaded the first time it is read.
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    T t = new T();
                    t.Load();
                    instance = t;
                }
                return instance;
            }
        }

        protected abstract void Load();
    }

    // Rows from Config/<row type name>.json, a JSON array.
    public abstract class ConfigCategory<TCategory, TRow> : ConfigSingleton<TCategory>
            where TCategory : ConfigCategory<TCategory, TRow>, new() where TRow : IConfig
    {
        private Dictionary<int, TRow> rows;

        protected override void Load()
        {
            // Reads a JSON array next to the executable the first time Instance is read; ET fills
            // its config categories from exported binary config files through its config loader.
            string path = Path.Combine(AppContext.BaseDirectory, "Config", typeof(TRow).Name + ".json");
            this.rows = JsonConvert.DeserializeObject<List<TRow>>(File.ReadAllText(path)).ToDictionary(r => r.Id);
            this.AfterLoad();
        }

        protected virtual void AfterLoad()
        {
        }

        public TRow Get(int id) => this.rows.GetValueOrDefault(id);

        public Dictionary<int, TRow> GetAll() => this.rows;
    }

    public class StartMachineConfig : IConfig
    {
        public int Id { get; set; }
        public string InnerIP { get; set; }
        public string OuterIP { get; set; }
        public int WatcherPort { get; set; }
    }

    public class StartMachineConfigCategory : ConfigCategory<StartMachineConfigCategory, StartMachineConfig>
    {
    }

    public class StartProcessConfig : IConfig
    {
        public int Id { get; set; }
        public int MachineId { get; set; }
        public int InnerPort { get; set; }

        public string InnerIP => StartMachineConfigCategory.Instance.Get(this.MachineId).InnerIP;
        public string OuterIP => StartMachineConfigCategory.Instance.Get(this.MachineId).OuterIP;
        public IPEndPoint InnerIPPort => new IPEndPoint(IPAddress.Parse(this.InnerIP), this.InnerPort);
    }

    public class StartProcessConfigCategory : ConfigCategory<StartProcessConfigCategory, StartProcessConfig>
    {
    }

    public class StartSceneConfig : IConfig
    {
        public int Id { get; set; }
        public int Process { get; set; }
        public int Zone { get; set; }
        public SceneType Type { get; set; }
        public string Name { get; set; }
        public int OuterPort { get; set; }

        public long InstanceId => IdGenerater.InstanceIdOf(this.Process, this.Id);
        public StartProcessConfig StartProcessConfig => StartProcessConfigCategory.Instance.Get(this.Process);
        public IPEndPoint InnerIPOutPort => new IPEndPoint(IPAddress.Parse(this.StartProcessConfig.InnerIP), this.OuterPort);
        public IPEndPoint OuterIPPort => new IPEndPoint(IPAddress.Parse(this.StartProcessConfig.OuterIP), this.OuterPort);
    }

    public class StartSceneConfigCategory : ConfigCategory<StartSceneConfigCategory, StartSceneConfig>
    {
        // GameServer scenes by zone.
        public Dictionary<int, List<StartSceneConfig>> Games { get; } = new Dictionary<int, List<StartSceneConfig>>();

        protected override void AfterLoad()
        {
            foreach (StartSceneConfig config in this.GetAll().Values.Where(c => c.Type == SceneType.GameServer))
            {
                if (!this.Games.TryGetValue(config.Zone, out List<StartSceneConfig> list))
                {
                    this.Games[config.Zone] = list = new List<StartSceneConfig>();
                }
                list.Add(config);
            }
        }

        public List<StartSceneConfig> GetByProcess(int process)
        {
            return this.GetAll().Values.Where(c => c.Process == process).ToList();
        }
    }

    public static class NetworkHelper
    {
        public static IPEndPoint ToIPEndPoint(string address) => IPEndPoint.Parse(address);
    }

    public static class WatcherHelper
    {
        // The machine config whose InnerIP is one of this machine's addresses.
        public static StartMachineConfig GetThisMachineConfig()
        {
            HashSet<string> ips = NetworkInterface.GetAllNetworkInterfaces()
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address.ToString()).ToHashSet();
            return StartMachineConfigCategory.Instance.GetAll().Values.FirstOrDefault(c => ips.Contains(c.InnerIP))
                    ?? throw new Exception("no StartMachineConfig for this machine");
        }
    }

    public static class JsonHelper
    {
        public static string ToJson(this object obj) => JsonConvert.SerializeObject(obj);
    }

    public static class StringHelper
    {
        public static byte[] ToUtf8(this string s) => Encoding.UTF8.GetBytes(s);
    }
}
