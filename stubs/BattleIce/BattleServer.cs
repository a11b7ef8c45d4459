// Stand-in of the battle server: one in-process server answering the BattleIce proxies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BattleIce
{
    public class BattleServer : ZoneManagerPrx, XmdsManagerPrx
    {
        public class Zone
        {
            public Zone(string instanceId, int templateId, string data)
            {
                this.InstanceId = instanceId;
                this.TemplateId = templateId;
                this.Data = data;
            }

            public string InstanceId { get; }
            public int TemplateId { get; }
            public string Data { get; }
            public IReadOnlyDictionary<int, JObject> Units => this.units;

            internal readonly Dictionary<int, JObject> units = new Dictionary<int, JObject>();
            internal int lastObjectId;
        }

        public class EnteredPlayer
        {
            public string InstanceId { get; internal set; }
            public JObject Data { get; internal set; }
            public float X { get; internal set; }
            public float Y { get; internal set; }
            public float Direction { get; internal set; }
            public int Hp { get; internal set; }
            public int Mp { get; internal set; }
        }

        private static readonly List<WeakReference<BattleServer>> instances = new List<WeakReference<BattleServer>>();
        private static Thread reader;

        private readonly SynchronizationContext context;
        private readonly Dictionary<string, Zone> zones = new Dictionary<string, Zone>();
        private readonly Dictionary<string, EnteredPlayer> players = new Dictionary<string, EnteredPlayer>();
        private readonly List<string> calls = new List<string>();
        private ZoneManagerCallback callback;

        // Created on the main thread: events are posted back to it.
        public BattleServer()
        {
            this.context = SynchronizationContext.Current;
            lock (instances)
            {
                instances.Add(new WeakReference<BattleServer>(this));
                if (reader == null)
                {
                    reader = new Thread(ReadStandardInput) { IsBackground = true, Name = "BattleServer stdin" };
                    reader.Start();
                }
            }
        }

        public IReadOnlyDictionary<string, Zone> Zones => this.zones;

        // Players that entered, by player id; Data is the whole enter data as it arrived.
        public IReadOnlyDictionary<string, EnteredPlayer> Players => this.players;

        // One line per call, in order.
        public IReadOnlyList<string> Calls => this.calls;

        public void SetCallback(ZoneManagerCallback callback)
        {
            this.callback = callback;
            this.Record($"setCallback {callback?.GetType().Name}");
        }

        // Raises a battle server event: the callback gets it on the main thread.
        public void RaiseEvent(string eventType, string msg)
        {
            Console.WriteLine($"[BattleServer] event {eventType} {msg}");
            if (this.context == null)
            {
                this.Dispatch(eventType, msg);
                return;
            }

            this.context.Post(_ => this.Dispatch(eventType, msg), null);
        }

        public int createZoneRequest(string playerId, string serverId, int templateId, string instanceId, bool force, string data)
        {
            if (this.zones.ContainsKey(instanceId) && !force)
            {
                this.Record($"createZoneRequest playerId={playerId} serverId={serverId} templateId={templateId} instanceId={instanceId} force={force} -> 1 (exists)");
                return 1;
            }

            this.RemoveZone(instanceId);
            this.zones.Add(instanceId, new Zone(instanceId, templateId, data));
            this.Record($"createZoneRequest playerId={playerId} serverId={serverId} templateId={templateId} instanceId={instanceId} force={force} data={OneLine(data)} -> 0");
            return 0;
        }

        public void destroyZoneRequest(string instanceId)
        {
            this.GetZone("destroyZoneRequest", instanceId);
            this.RemoveZone(instanceId);
            this.Record($"destroyZoneRequest instanceId={instanceId}");
        }

        public void playerEnterRequest(string playerId, string instanceId, string data)
        {
            this.GetZone("playerEnterRequest", instanceId);
            JObject enterData = JObject.Parse(data);
            // The temp data (x, y, direction, hp, mp) is the top-level object holding x and y.
            JObject temp = enterData.Properties().Select(p => p.Value).OfType<JObject>().FirstOrDefault(o => o["x"] != null && o["y"] != null);
            EnteredPlayer player = new EnteredPlayer
            {
                InstanceId = instanceId,
                Data = enterData,
                X = (float?)temp?["x"] ?? 0,
                Y = (float?)temp?["y"] ?? 0,
                Direction = (float?)temp?["direction"] ?? 0,
                Hp = (int?)temp?["hp"] ?? 0,
                Mp = (int?)temp?["mp"] ?? 0,
            };
            this.players[playerId] = player;
            this.Record($"playerEnterRequest playerId={playerId} instanceId={instanceId} x={player.X} y={player.Y} direction={player.Direction} hp={player.Hp} mp={player.Mp}");
        }

        public void playerLeaveRequest(string playerId, string instanceId, bool keepObject)
        {
            this.GetZone("playerLeaveRequest", instanceId);
            if (!keepObject && this.players.TryGetValue(playerId, out EnteredPlayer player) && player.InstanceId == instanceId)
            {
                this.players.Remove(playerId);
            }

            this.Record($"playerLeaveRequest playerId={playerId} instanceId={instanceId} keepObject={keepObject}");
        }

        public string getPlayerData(string playerId, bool changeArea)
        {
            if (!this.players.TryGetValue(playerId, out EnteredPlayer player))
            {
                this.Record($"getPlayerData playerId={playerId} changeArea={changeArea} -> \"\"");
                return "";
            }

            JObject data = new JObject
            {
                { "x", player.X },
                { "y", player.Y },
                { "direction", player.Direction },
                { "hp", player.Hp },
                { "mp", player.Mp },
            };
            string result = data.ToString(Formatting.None);
            this.Record($"getPlayerData playerId={playerId} changeArea={changeArea} -> {result}");
            return result;
        }

        // Returns the object id of the last unit added, 0 for none.
        public int addUnits(string instanceId, string data)
        {
            Zone zone = this.GetZone("addUnits", instanceId);
            int objectId = 0;
            foreach (JObject unit in JArray.Parse(data).OfType<JObject>())
            {
                objectId = ++zone.lastObjectId;
                zone.units.Add(objectId, unit);
            }

            this.Record($"addUnits instanceId={instanceId} data={OneLine(data)} -> {objectId}");
            return objectId;
        }

        public void removePointUnit(string instanceId, int objectId)
        {
            Zone zone = this.GetZone("removePointUnit", instanceId);
            bool removed = zone.units.Remove(objectId);
            this.Record($"removePointUnit instanceId={instanceId} objectId={objectId} removed={removed}");
        }

        public int refreshPlayerPKMode(string playerId, bool isChangePKMode, int pkMode)
        {
            this.Record($"refreshPlayerPKMode playerId={playerId} isChangePKMode={isChangePKMode} pkMode={pkMode} -> 0");
            return 0;
        }

        public void playerReady(string playerId)
        {
            this.Record($"playerReady playerId={playerId}");
        }

        public void autoBattle(string instanceId, string playerId, bool enable)
        {
            this.GetZone("autoBattle", instanceId);
            this.Record($"autoBattle instanceId={instanceId} playerId={playerId} enable={enable}");
        }

        public void notifyBattleServer(string instanceId, string name, string data)
        {
            this.GetZone("notifyBattleServer", instanceId);
            this.Record($"notifyBattleServer instanceId={instanceId} name={name} data={OneLine(data)}");
        }

        public void triggrBattleFunction(string playerId, int eventId, int value1, int value2, int value3, int value4, int value5, int value6)
        {
            this.Record($"triggrBattleFunction playerId={playerId} eventId={eventId} values={value1},{value2},{value3},{value4},{value5},{value6}");
        }

        // An unknown zone fails the call, as the remote call would.
        private Zone GetZone(string call, string instanceId)
        {
            if (instanceId != null && this.zones.TryGetValue(instanceId, out Zone zone))
            {
                return zone;
            }

            this.Record($"{call} instanceId={instanceId} -> no such zone");
            throw new InvalidOperationException($"battle server: no zone {instanceId} ({call})");
        }

        private void RemoveZone(string instanceId)
        {
            this.zones.Remove(instanceId);
            foreach (string playerId in this.players.Where(p => p.Value.InstanceId == instanceId).Select(p => p.Key).ToList())
            {
                this.players.Remove(playerId);
            }
        }

        private void Record(string line)
        {
            this.calls.Add(line);
            Console.WriteLine($"[BattleServer] {line}");
        }

        private void Dispatch(string eventType, string msg)
        {
            if (this.callback == null)
            {
                Console.WriteLine($"[BattleServer] no callback for event {eventType}");
                return;
            }

            try
            {
                this.callback.eventNotify(eventType, msg);
            }
            catch (Exception e)
            {
                Console.WriteLine($"[BattleServer] eventNotify {eventType} failed: {e}");
            }
        }

        private static string OneLine(string json)
        {
            try
            {
                return JToken.Parse(json).ToString(Formatting.None);
            }
            catch (JsonException)
            {
                return json?.Replace('\n', ' ').Replace("\r", "");
            }
        }

        // Each line typed on standard input, "eventType json", goes to every live server.
        private static void ReadStandardInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                int space = line.IndexOf(' ');
                string eventType = space < 0 ? line : line.Substring(0, space);
                string msg = space < 0 ? "" : line.Substring(space + 1).Trim();
                foreach (BattleServer server in LiveInstances())
                {
                    server.RaiseEvent(eventType, msg);
                }
            }
        }

        private static List<BattleServer> LiveInstances()
        {
            lock (instances)
            {
                instances.RemoveAll(r => !r.TryGetTarget(out _));
                return instances.Select(r => r.TryGetTarget(out BattleServer s) ? s : null).Where(s => s != null).ToList();
            }
        }
    }
}
