/*
 * Extension methods for a Map entity, which hosts one battle area. Awake reads the area options
 * from JSON, loads the map's config row, creates the per-openId dictionaries and attaches the
 * event, relive-time and rank components. Players join and leave through the Players dictionary,
 * and enter, leave, unit and removal requests go to the battle server through Ice proxies. Those
 * proxies are taken from the BattleIceAgentComponent of the domain scene, and every remote call
 * passes the map's Id as a trimmed string to name the zone. The unit bookkeeping methods stop
 * accepting new values once IsGameOver is set.
 */
using System.Linq;
using BattleIce;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ET.Server
{
    [FriendOf(typeof (Map))]
    [FriendOf(typeof (BattleIceAgentComponent))]
    public static class MapSystem
    {
        public class MapAwakeSystem : AwakeSystem<Map, Newtonsoft.Json.Linq.JObject>
        {
            protected override void Awake(Map self, Newtonsoft.Json.Linq.JObject opts)
            {
                // Stamped with server time, so it records when the area was created on this
                // server.
                self.createTime = TimeHelper.ServerNow();
                Log.Debug($"create area opts:{JsonConvert.SerializeObject(opts, Newtonsoft.Json.Formatting.Indented)}");

                //服的id
                self.LogicServerId = opts.SelectToken("logicServerId") == null ? 0 : Convert.ToInt32(opts.SelectToken("logicServerId"));
                // A missing logicServerId, just above, falls back to 0. areaId selects the
                // MapConfig entry, which supplies both Prop and Type.
                self.MapId = Convert.ToInt32(opts.SelectToken("areaId"));

                self.Prop = ConfigSingleton<MapConfigCategory>.Instance.Get(self.MapId);
                self.Type = self.Prop.Type;

                // All three dictionaries are keyed by openId and start empty; AddUnitPlayer and
                // AddUnitObjId fill the first two.
                self.UnitPlayers = new Dictionary<string, int>();
                self.UnitObjIds = new Dictionary<string, int>();
                self.UnitPlayerLikes = new Dictionary<string, int>();

                // MapRankComponent attached here is the instance on which UpdateRank runs for this
                // map.
                self.AddComponent<MapEventComponent>();
                //添加复活时间相关的组件
                self.AddComponent<MapReliveTimeComponent>();

                //添加场景伤害统计相关的组件
                self.AddComponent<MapRankComponent>();
            }
        }

        public class MapDestroySystem : DestroySystem<Map>
        {
            protected override void Destroy(Map self)
            {
            }
        }

        public static ZoneManagerPrx GetZoneManager(this Map self)
        {
            // Both proxy getters assume the domain scene already carries a
            // BattleIceAgentComponent.
            return self.DomainScene().GetComponent<BattleIceAgentComponent>().IceZoneManager;
        }

        public static XmdsManagerPrx GetXmdsManager(this Map self)
        {
            return self.DomainScene().GetComponent<BattleIceAgentComponent>().IceXmdsManager;
        }

        public static GetPlayerData GetPlayerData(this Map self, long playerId)
        {
            // The player id is sent as a trimmed string. A null or empty reply yields null instead
            // of a deserialized object.
            string playerData = self.GetXmdsManager().getPlayerData(playerId.ToString().Trim(), true);
            return string.IsNullOrEmpty(playerData) ? null : JsonConvert.DeserializeObject<GetPlayerData>(playerData);
        }

        public static void SyncPlayerHistoryData(this Map self, WNPlayer player)
        {
            // With no data from the battle server nothing is synced. Otherwise the current data is
            // synced first and then the history data, both tied to this map's InstanceId.
            GetPlayerData playerData = self.GetPlayerData(player.GetId());
            if (null == playerData)
            {
                return;
            }

            //玩家历史数据
            player.GetComponent<PlayerTempDataComponent>().SyncNowData(self.MapId, self.InstanceId, playerData);
            player.GetComponent<PlayerTempDataComponent>().SyncHistoryData(self.Prop, self.InstanceId, playerData);
        }

        public static void AddPlayer(this Map self, WNPlayer player)
        {
            Log.Info($"addPlayer: playerId={player.GetId()}, mapId={self.MapId}, ip={player.Session.RemoteAddress}");

            // The force is set before the player is registered, and every player gets force 2.
            self.SetForce(player);
            // TryAdd keeps an existing entry for the same id, but player.Map is pointed at this
            // map either way.
            self.Players.TryAdd(player.GetId(), player);
            player.Map = self;
        }

        public static WNPlayer GetPlayer(this Map self, long playerId)
        {
            return self.Players.TryGetValue(playerId, out WNPlayer player) ? player : null;
        }

        public static void SetForce(this Map self, WNPlayer player)
        {
            player.Force = 2;
        }

        public static void RemovePlayer(this Map self, WNPlayer player, bool keepObject)
        {
            Log.Info($"removePlayer: playerId={player.GetId()}, mapId={self.MapId}, ip={player.Session.RemoteAddress}");

            // The lookup is by id, so an entry for that id is removed even if it holds another
            // WNPlayer object.
            WNPlayer oldPlayer = self.GetPlayer(player.GetId());
            if (oldPlayer != null)
            {
                self.Players.Remove(player.GetId());
            }

            // Clearing ready lets the next PlayerEnterRequest for this player go through instead
            // of being skipped.
            player.GetComponent<PlayerTempDataComponent>().MapData.ready = false;
        }

        public static void PlayerEnterRequest(this Map self, WNPlayer player)
        {
            // A player already marked ready is only logged and no request is sent.
            bool ready = player.GetComponent<PlayerTempDataComponent>().MapData.ready;
            if (ready)
            {
                Log.Info($"PlayerEnterRequest: playerId={player.GetId()}, ready={ready}");
                return;
            }

            // Any failure, including building the enter data, is logged as a warning and not
            // rethrown; ready is not changed here.
            try
            {
                //字符串传输
                String enterSceneData = player.ToJSON4EnterScene(self);
                Log.Debug($"{player.GetName()}, enterSceneData:{enterSceneData}");

                // The zone was created under self.Id, so the enter and leave requests both use it.
                self.GetZoneManager().playerEnterRequest(player.GetId().ToString().Trim(), self.Id.ToString().Trim(), enterSceneData);
            }
            catch (Exception e)
            {
                Log.Warning($"playerEnterRequest: playerName={player.GetName()}, instanceId={self.Id}, mapName={self.Prop.Name}, serverID={self.BattleServerId}, e={e}");
            }
        }

        public static void PlayerLeaveRequest(this Map self, WNPlayer player, bool keepObject)
        {
            try
            {
                // Failures are only logged, and the debug line below is written whether or not the
                // call succeeded.
                self.GetZoneManager().playerLeaveRequest(player.GetId().ToString().Trim(), self.Id.ToString().Trim(), keepObject);
            }
            catch (Exception e)
            {
                Log.Warning("playerLeaveRequest: catch - " + e);
            }

            Log.Debug("playerLeaveRequest--------------------" + player.GetName() + " - " + self.InstanceId + " - " + self.Prop.Name);
        }

        public static void BindBattleServer(this Map self, WNPlayer player, string serverId)
        {
            // The stored id appears in the warning logged when an enter request fails.
            self.BattleServerId = serverId;
        }

        public static async ETTask<int> AddUnits(this Map self, List<Struct.MonsterUnit> data, bool needReturn)
        {
            // An empty list returns 0 without calling the battle server.
            if (data.Count > 0)
            {
                int result = 0;
                if (needReturn)
                {
                    // Only when needReturn is set does the remote return value become the result.
                    // Otherwise it is logged as objId and the method returns 0.
                    result = self.GetXmdsManager().addUnits(self.Id.ToString().Trim(), JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented));
                    Log.Info($"addUnits needReturn : mapId={self.MapId}, instanceId={self.Id.ToString().Trim()}, data={data}, add units result={result}");
                }
                else
                {
                    int objId = self.GetXmdsManager().addUnits(self.Id.ToString().Trim(), JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented));
                    Log.Info($"addUnits: mapId={self.MapId}, instanceId={self.Id.ToString().Trim()}, objId={objId}");
                }

                // The remote call is synchronous, so the task is already complete when it is
                // awaited here.
                await ETTask.CompletedTask;
                return result;
            }

            return 0;
        }

        public static async ETTask<int> AddUnits(this Map self, Struct.MonsterUnit data, bool needReturn)
        {
            // Wraps a single unit in a one-item list so both overloads share one code path.
            List<Struct.MonsterUnit> listData = new List<Struct.MonsterUnit>();
            listData.Add(data);
            return await self.AddUnits(listData, needReturn);
        }

        public static async ETTask RemovePointUnit(this Map self, int objectId)
        {
            // Removes the unit with that object id from this map's zone on the battle server.
            self.GetXmdsManager().removePointUnit(self.Id.ToString().Trim(), objectId);
            await ETTask.CompletedTask;
        }


        /// <summary>
        /// BO4 -1  BO3 - 2
        /// </summary>
        /// <param name="self"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string ReliveData(this Map self, ReliveType type)
        {
            // Only type varies between calls; the cost, item type, hp and mp values are fixed.
            JObject data = new JObject();
            data.Add("type", (int)type); // , 1:GP复活, 2:诗歌卡复活
            data.Add("qty", 0); //复活消耗
            data.Add("itemType", "diamond"); //复活消耗
            data.Add("hp", 8); //复活后血量0代表满血
            data.Add("mp", 0); //复活后蓝量

            return JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented);
        }

        public static bool IsGameOver(this Map self)
        {
            // Reads the map's IsGameOver field.
            return self.IsGameOver;
        }

        /// <summary>
        /// 加入统计
        /// </summary>
        /// <param name="openId"></param>
        /// <param name="objId"></param>
        public static void AddUnitObjId(this Map self, string openId, int objId)
        {
            // Non-positive ids are ignored, and once the game is over the mapping is frozen.
            if (objId <= 0 || IsGameOver(self))
            {
                return;
            }

            // TryAdd followed by the indexer acts as an upsert, so the latest objId for an openId
            // wins.
            if (!self.UnitObjIds.TryAdd(openId, objId))
            {
                self.UnitObjIds[openId] = objId;
            }
        }

        public static int GetUnitObjId(this Map self, string openId)
        {
            // An unknown openId returns 0, the same value AddUnitObjId refuses to store, so 0
            // means no entry.
            if (self.UnitObjIds.TryGetValue(openId, out int value))
            {
                return value;
            }

            return 0;
        }

        public static void AddUnitPlayer(this Map self, string openId, int templateId)
        {
            // Uses the same rules as AddUnitObjId: non-positive ids and calls after game over are
            // dropped, and the latest value wins.
            if (templateId <= 0 || IsGameOver(self))
            {
                return;
            }

            if (!self.UnitPlayers.TryAdd(openId, templateId))
            {
                self.UnitPlayers[openId] = templateId;
            }
        }

        public static int GetUnitTemplateId(this Map self, string openId)
        {
            // Returns 0 for an openId with no recorded template.
            if (self.UnitPlayers.TryGetValue(openId, out int value))
            {
                return value;
            }

            return 0;
        }

        public static string GetCurXY(this Map self)
        {
            // The string depends on which of units 1001 and 1002 are in DeadUnits. {1001} gives
            // "150;85" and {1001,1002} gives "70;85". Any other set, such as {1002}, an empty set
            // or three or more entries, gives "230;85".
            return self.DeadUnits.Count switch
            {
                0 => "230;85",
                1 => self.DeadUnits.Contains(1001) ? "150;85" : "230;85",
                2 => self.DeadUnits.Contains(1001) && self.DeadUnits.Contains(1002) ? "70;85" : "230;85",
                _ => "230;85"
            };
        }
    }
}
