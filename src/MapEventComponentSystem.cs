/*
 * Event hooks for a map's MapEventComponent. The awake and destroy systems only log, and several
 * hooks have empty bodies. The hooks that do work act on the Map they are passed: unit deaths
 * record destroyable monster templates, game over removes every player and destroys the zone, and
 * battle reports are turned into entries for the map's rank component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ET.Server
{
	[FriendOf(typeof (MapEventComponent))]
	[FriendOf(typeof (Map))]
	public static class MapEventComponentSystem
	{
		public class MapEventComponentAwakeSystem : AwakeSystem<MapEventComponent>
		{
			protected override void Awake(MapEventComponent self)
			{
                Log.Info("创建事件组件...");
			}
		}

		public class MapEventComponentDestroySystem : DestroySystem<MapEventComponent>
		{
			protected override void Destroy(MapEventComponent self)
			{
                Log.Info("销毁事件组件...");
			}
		}

		public static void OnReady(this MapEventComponent self, WNPlayer player)
		{
		}

		public static void OnPlayerLogin(this MapEventComponent self, WNPlayer player)
		{

		}
		
		public static void OnPlayerEntered(this MapEventComponent self, WNPlayer player)
		{
		}

        public static void OnUnitDead(this MapEventComponent self, Map map, JObject msg)
        {
			// Only unitType 0 is handled; any other value passes through the switch with no
			// effect.
			int unitType = Convert.ToInt32(msg.SelectToken("unitType"));
			switch (unitType)
			{
				//怪物死亡
				case 0:
					{
						int unitTemplateId = Convert.ToInt32(msg.SelectToken("unitTemplateId"));
                        var cfg = ConfigSingleton<MonsterCategory>.Instance.Get(unitTemplateId);
						if (cfg == null)
						{
							Log.Error($"单位死亡...找不到怪物配置 : unitTemplateId={unitTemplateId}, MapId={map.MapId}, data={msg}");
							return;
						}
                        // Only monsters whose AI category is Destroy are recorded. The Contains
                        // check keeps DeadUnits free of repeats, so two deaths of the same
                        // template add it once.
                        if (cfg.Atype == (int)EAICategory.Destroy)
						{
							if (!map.DeadUnits.Contains(unitTemplateId))
							{
								map.DeadUnits.Add(unitTemplateId);
							}
						}
                        break;
					}
			}
			
        }

        public static void OnMessageEvent(this MapEventComponent self, JObject msg)
        {
		}
		
		public static void OnGameOver(this MapEventComponent self, Map map)
		{
			map.IsGameOver = true;
			if (map?.Players == null) { return; }
			
			// For each non-null player, history is synced before the leave and remove calls, and
			// the player's Map link is cleared last.
			foreach (var player in map.Players.Values.Where(player => player != null))
			{
				MapSystem.SyncPlayerHistoryData(map, player);
				MapSystem.PlayerLeaveRequest(map, player, false);
				
				MapSystem.RemovePlayer(map, player, false);
				player.Map = null;
			}
			// The zone is destroyed only after all players are detached, keyed by the map id as a
			// string.
			MapSystem.GetZoneManager(map).destroyZoneRequest(map.Id.ToString());
		}

        public static void OnPickItem(this MapEventComponent self, JObject msg)
        {
		}

        public static void OnKillBoss(this MapEventComponent self, JObject msg)
        {
        }

        public static void OnBattleReport(this MapEventComponent self, Map map, JObject msg)
        {
			// The report list arrives as a JSON string under "data"; a missing or empty value ends
			// the handler with no rank update.
			var datas = Convert.ToString(msg.SelectToken("data"));
			if(string.IsNullOrEmpty(datas))
			{  
				return ;
			}
		    List<Struct.BattleReports> curBattleReports=new List<Struct.BattleReports>();
		    List<Struct.BattleReports> ary= JsonConvert.DeserializeObject<List<Struct.BattleReports>>(datas);
            if (ary == null || ary.Count <= 0)
		    {
		        return;
		    }
		    foreach(Struct.BattleReports val in ary){
		    	// Only entries with Force 1 are kept for ranking.
		    	if(val.Force!=1)
		    	{
		    		continue;
		    	}
                uint ID = val.ID;
                // An empty PlayerUUID becomes 0, so the entry is treated as a monster.
                long PlayerUUID = string.IsNullOrEmpty(val.PlayerUUID) ? 0 : Convert.ToInt64(val.PlayerUUID);
				int TemplateId= val.TemplateId;
				int Force=val.Force;
				int TotalDamage= val.TotalDamage;
				// A player unit is named "玩家-" plus its template id. A monster takes its
				// configured name when the template id is positive and found. Any other unit keeps
				// an empty name.
				string unitName = "";

				//单位是玩家还是怪物
				if (PlayerUUID > 0)
                {
					unitName = "玩家-" + TemplateId.ToString();
                }
				else
                {
                    if (TemplateId > 0)
                    {
                        var cfg = ConfigSingleton<MonsterCategory>.Instance.Get(TemplateId);
                        if (cfg != null)
                        {
							unitName = cfg.Name;
						}
					}
                }
                // Filtered entries are rebuilt with the derived name. The rank update still runs
                // if every entry was skipped, and it then gets an empty list.
                curBattleReports.Add(new Struct.BattleReports(ID, val.PlayerUUID, TemplateId, unitName, Force, TotalDamage));
            }
		    //根据场次分析出排名
		    //当局排行
		    MapRankComponentSystem.UpdateRank(map.GetComponent<MapRankComponent>(), curBattleReports, map);
		}
    }
}
