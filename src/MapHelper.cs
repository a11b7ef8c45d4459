/*
 * Moves players between map instances and creates map instances on the battle server. Moves
 * resolve the target into an AreaData and go through ChangeArea. ChangeArea syncs history on the
 * current map, checks PK mode with the battle server unless forced, records the spawn point and
 * calls PlayerEnterAreaServer, which removes the player from the old map and adds it to the new
 * one. BindPlayerDispatch places a player on the map stored in its temp data and calls CreateMap
 * when that map is not found. CreateMap asks the zone manager to create the zone, and on success
 * CreateLocalMap registers a matching local Map.
 */
using System;
using BattleIce;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ET.Server
{
    public static class MapHelper
    {
        /// <summary>
        /// 根据场景InstanceId传送到区域
        /// </summary>
        /// <param name="player"></param>
        /// <param name="instanceId"></param>
        public static void EnterAreaByInstanceId(WNPlayer player, long instanceId, float targetX, float targetY, bool forceChange)
        {
            // map is used without a null check, so instanceId must name a map already registered
            // in GameMapComponent.
            Map map = player.DomainScene().GetComponent<GameMapComponent>().Get(instanceId);
            AreaData areaData = new AreaData(map.MapId, instanceId);
            areaData.targetX = targetX;
            areaData.targetY = targetY;
            DispatchByInstanceId(player, areaData, forceChange);
        }
        
        public static Map DispatchByInstanceId(WNPlayer player, AreaData areaData, bool forceCreate)
        {
            // When the player is already on that instance, this returns null and does nothing.
            // Otherwise it returns whatever the lookup finds after ChangeArea, whether or not
            // ChangeArea moved the player.
            if (PlayerSystem.GetMapInstanceId(player) == areaData.instanceId)
            {
                return null;
            }
            ChangeArea(player, areaData, forceCreate);
            return player.DomainScene().GetComponent<GameMapComponent>().Get(areaData.instanceId);
        }
        
        public static Map ChangeArea(WNPlayer player, AreaData areaData, bool forceChange)
        {
            Map curArea = player.Map;
            if (curArea != null)
            {
                // If the player is already on the target instance, the current map is returned
                // without syncing history or re-entering.
                if (curArea.Id == areaData.instanceId)
                {
                    Log.Info($"changeArea1已在场景：{curArea.Prop.Name}, playerId={PlayerSystem.GetId(player)}, playerName={PlayerSystem.GetName(player)}");
                    return curArea;
                }
                // History is synced on the map being left before the checks below, so the sync
                // happens even if the move is then refused.
                MapSystem.SyncPlayerHistoryData(curArea, player);
            }
            Map map = player.DomainScene().GetComponent<GameMapComponent>().Get(areaData.instanceId);
            if (map == null)
            {
                Log.Debug($"目标场景为空");
                return null;
            }
            // Unless the move is forced, refreshPlayerPKMode must return 0. Any other code aborts
            // with null, and the player stays on its current map.
            if (forceChange == false)
            {
                int resCode = PlayerSystem.GetXmdsManager(player).refreshPlayerPKMode($"{PlayerSystem.GetId(player)}".Trim(), true, 0);
                if (resCode != 0)
                {
                    Log.Warning($"refreshPlayerPKMode resCode={resCode}, playerId={PlayerSystem.GetId(player)}, 当前场景={player.GetComponent<PlayerTempDataComponent>().MapData.mapId}, 传送场景={areaData.areaId}");
                    return null;
                }
            }
            player.GetComponent<PlayerTempDataComponent>().SyncBornData(areaData.targetX, areaData.targetY, areaData.areaId);
            player.BornType = PlayerBornType.CHANGE_AREA;
            player.EnterState = (int) PlayerEnterType.MULTI_ENTER;
            return PlayerEnterAreaServer(player, areaData.instanceId);
        }
        
        public static void PlayerEnterAreaServerInner(WNPlayer player, Map map)
        {
            PlayerSystem.InitBornData(player);
            MapSystem.AddPlayer(map, player);
        }
        
        public static Map PlayerEnterAreaServer(WNPlayer player, long instanceId)
        {
            // If the target map is missing, only a warning is logged. The player is not removed
            // from its current map, and null is returned.
            Map map = player.DomainScene().GetComponent<GameMapComponent>().Get(instanceId);
            if (map != null)
            {
                Map originMap = player.Map;
                if (originMap != null)
                {
                    // The player leaves its current map before joining the new one.
                    MapSystem.RemovePlayer(originMap, player, false);
                }
                PlayerEnterAreaServerInner(player, map);
            }
            else
            {
                Log.Warning($"playerEnterAreaServer场景不存在: playerId={PlayerSystem.GetId(player)}, instanceId={instanceId}");
            }
            return map;
        }
        
        public static Map BindPlayerDispatch(WNPlayer player)
        {
            Map map = null;
            PlayerMapInfo mapInfo = player.GetComponent<PlayerTempDataComponent>().MapData;
            // The stored instance is looked up only when the stored mapId has a config. With no
            // config, CreateMap fails on the same lookup, and the method returns null.
            MapConfig config = MapConfigCategory.Instance.Get(mapInfo.mapId);
            if (config != null)
            {
                map = player.DomainScene().GetComponent<GameMapComponent>().Get(mapInfo.mapInstanceId);
            }
            if (map == null)
            {
                JObject jObject = new JObject();
                jObject.Add("id", PlayerSystem.GetId(player));
                jObject.Add("logicServerId", PlayerSystem.GetLogicServerId(player));
                jObject.Add("areaId", mapInfo.mapId);
                // A fresh instance of the stored mapId is requested without forcing when the
                // stored instance no longer exists.
                map = MapHelper.CreateMap(player, jObject, false);
            }
            if (map != null)
            {
                // A found map and a newly created one both go through an unforced ChangeArea, so
                // the PK-mode check applies. The map is returned even if ChangeArea refuses the
                // move.
                ChangeArea(player, new AreaData(map.MapId, map.Id), false);
            }
            return map;
        }
        
        public static Map CreateMap(WNPlayer player, JObject jObject, bool forceCreate)
        {
            Log.Debug($"createArea areaData:{JsonConvert.SerializeObject(jObject, Formatting.Indented)}");
            // areaId is the only field of jObject read here. It selects the MapConfig, and an
            // unknown id returns null before anything is sent to the battle server.
            int areaId = Convert.ToInt32(jObject.SelectToken("areaId"));
            MapConfig config = MapConfigCategory.Instance.Get(areaId);
            if (config == null)
            {
                return null;
            }
            // The instance id is generated locally, sent to the battle server as a decimal string
            // and later used as the local Map's Id.
            long instanceId = IdGenerater.Instance.GenerateInstanceId();
            // Config Type 1 turns on the space-division flag, and Type is also passed on unchanged
            // as sceneType.
            bool usespaceDiv = config.Type == 1; //是否启用九宫算法
            JObject prop = new JObject();
            prop.Add("monsterHard", config.MonsterHard);
            prop.Add("calPKValue", config.ignorePkRule == 0);
            prop.Add("allowAutoGuard", config.AutoFight);
            prop.Add("usespaceDiv", usespaceDiv);
            prop.Add("sceneType", config.Type);
            prop.Add("areaType", config.AreaType);
            prop.Add("canRiding", config.RideMount == 1);
            prop.Add("killInterval", config.killInterval);
            prop.Add("killFullNum", config.killFullNum);
            prop.Add("killFullCollSec", config.killFullCollSec);
            prop.Add("averageLevel", 0); //暂时取消按玩家等级动态初始化地图怪物数量
            // prop is serialized before instanceId and areaId are added below. The battle server
            // therefore gets only the config-derived properties, while the local Map's init data
            // gets both ids as well.
            string prop_creation = JsonConvert.SerializeObject(prop, Formatting.Indented);

            Log.Info($"createArea instanceId:{instanceId}, templateId:{config.TemplateID}, bs:{PlayerSystem.GetZoneManager(player)}");
            // The battle server id is "bs-" plus ConstGame.GameServerId, which SceneFactory sets
            // when the game server scene is created. The same id is bound to the local map. A
            // result code of 0 means success.
            int resCode = PlayerSystem.GetZoneManager(player).createZoneRequest($"{PlayerSystem.GetId(player)}", $"bs-{ConstGame.GameServerId}", config.TemplateID, $"{instanceId}", forceCreate, prop_creation);
            if (resCode == 0)
            {
                prop.Add("instanceId", instanceId);
                prop.Add("areaId", areaId);
                return CreateLocalMap(player, config, prop, instanceId, areaId, $"bs-{ConstGame.GameServerId}");
            }
            else
            {
                Log.Warning($"createZoneRequest resCode={resCode}, mapID={config.Id}, playerId={PlayerSystem.GetId(player)}");
            }
            return null;
        }
        
        public static Map CreateLocalMap(WNPlayer player, MapConfig prop, JObject data, long instanceId, int mapId, string bsServerId)
        {
            Scene scene = player.DomainScene();
            // The Map becomes a child of GameMapComponent, with the instance id as its Id and the
            // prop object as its init data. It is then bound to the battle server and registered
            // through Add.
            Map area = scene.GetComponent<GameMapComponent>().AddChildWithId<Map, JObject>(instanceId, data);
            if (area != null)
            {
                Log.Info($"创建Area场景:{area.MapId}, instanceId:{instanceId}, srvId:" + area.LogicServerId);
                area.BindBattleServer(player, bsServerId);
                scene.GetComponent<GameMapComponent>().Add(area, 10098);
            }
            else
            {
                Log.Error($"createZone:{mapId} fail! there is no area type of this,type:{prop.Type}");
            }
            return area;
        }
    }
}
