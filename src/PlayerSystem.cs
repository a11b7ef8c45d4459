/*
 * Extension methods for WNPlayer. Field getters read the persisted PlayerDataComponent, and the
 * Ice proxies come from the domain scene's BattleIceAgentComponent. The login flow runs in a fixed
 * order: OnLogin sets ReadyFirst and registers the player in GamePlayerComponent under GetId.
 * OnReady then calls OnEndEnterScene, which marks MapData ready once and notifies the Xmds
 * manager, and only afterwards clears ReadyFirst. InitBornData picks which stored position becomes
 * the current one. ToJSON4EnterScene packs the player into the JSON payload for the battle server.
 */
using System;
using System.Collections.Generic;
using BattleIce;

namespace ET.Server
{
    [FriendOf(typeof (WNPlayer))]
    [FriendOf(typeof(BattleIceAgentComponent))]
    public static class PlayerSystem
    {
        /// <summary>
        /// The player id comes from PlayerDataComponent, not from the entity. It keys
        /// GamePlayerComponent and is sent as the uuid string, so the component must be attached
        /// before any of these getters run.
        /// </summary>
        public static long GetId(this WNPlayer self)
        {
            return self.GetComponent<PlayerDataComponent>().Data.Id;
        }

        /// <summary>
        /// Awake only logs; the session and PlayerInfo arguments are not stored here.
        /// </summary>
        public class PlayerAwakeSystem : AwakeSystem<WNPlayer, Session, PlayerInfo>
        {
            protected override void Awake(WNPlayer self, Session session, PlayerInfo playerInfo)
            {
                Log.Info("创建玩家实体...");
            }
        }
        
        public class PlayerDestroySystem: DestroySystem<WNPlayer>
        {
            protected override void Destroy(WNPlayer self)
            {
                Log.Info("销毁玩家实体...");

            }
        }
        
        /// <summary>
        /// 获取玩家类型
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        public static int GetPlayerType(this WNPlayer self)
        {
            return self.GetComponent<PlayerDataComponent>().Data.PlayerType;
        }
        
        /// <summary>
        /// 获取直播间id
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        public static string GetRoomId(this WNPlayer self)
        {
            return self.GetComponent<PlayerDataComponent>().Data.RoomId;
        }

        public static string GetName(this WNPlayer self)
        {
            return self.GetComponent<PlayerDataComponent>().Data.Name;
        }

        public static int GetSex(this WNPlayer self)
        {
            return self.GetComponent<PlayerDataComponent>().Data.Sex;
        }

        public static int GetPro(this WNPlayer self)
        {
            return self.GetComponent<PlayerDataComponent>().Data.Pro;
        }

        public static long GetExp(this WNPlayer self)
        {
            return self.GetComponent<PlayerDataComponent>().Data.Exp;
        }

        public static int GetLevel(this WNPlayer self)
        {
            return self.GetComponent<PlayerDataComponent>().Data.Level;
        }

        public static long GetGold(this WNPlayer self)
        {
            return self.GetComponent<PlayerDataComponent>().Data.Gold;
        }

        /// <summary>
        /// Requires Map to be set; a player with no map throws here.
        /// </summary>
        public static  long GetMapInstanceId(this WNPlayer self)
        {
            return self.Map.InstanceId;
        }
        
        public static int GetLogicServerId(this WNPlayer self)
        {
            return self.GetComponent<PlayerDataComponent>().Data.LogicServerId;
        }
        
        /// <summary>
        /// Both proxies belong to the domain scene and are shared by every player in it.
        /// </summary>
        public static ZoneManagerPrx GetZoneManager(this WNPlayer self)
        {
            return self.DomainScene().GetComponent<BattleIceAgentComponent>().IceZoneManager;
        }

        public static XmdsManagerPrx GetXmdsManager(this WNPlayer self)
        {
            return self.DomainScene().GetComponent<BattleIceAgentComponent>().IceXmdsManager;
        }
        
        public static void InitBornData(this WNPlayer self)
        {
            // LAST copies the history fields into the current map fields and RESPAWN copies the
            // born fields. For example, LAST with historyMapId 10098 and historyX 230 sets mapId
            // 10098 and x 230. Any other born type leaves the current fields as they are.
            switch (self.BornType)
            {
                case PlayerBornType.LAST:
                    self.GetComponent<PlayerTempDataComponent>().MapData.mapId = self.GetComponent<PlayerTempDataComponent>().MapData.historyMapId;
                    self.GetComponent<PlayerTempDataComponent>().MapData.mapInstanceId = self.GetComponent<PlayerTempDataComponent>().MapData.historyMapInstanceId;
                    self.GetComponent<PlayerTempDataComponent>().MapData.x = self.GetComponent<PlayerTempDataComponent>().MapData.historyX;
                    self.GetComponent<PlayerTempDataComponent>().MapData.y = self.GetComponent<PlayerTempDataComponent>().MapData.historyY;
                    break;
                case PlayerBornType.RESPAWN:
                    self.GetComponent<PlayerTempDataComponent>().MapData.mapId = self.GetComponent<PlayerTempDataComponent>().MapData.bornMapId;
                    self.GetComponent<PlayerTempDataComponent>().MapData.mapInstanceId = self.GetComponent<PlayerTempDataComponent>().MapData.bornMapInstanceId;
                    self.GetComponent<PlayerTempDataComponent>().MapData.x = self.GetComponent<PlayerTempDataComponent>().MapData.bornX;
                    self.GetComponent<PlayerTempDataComponent>().MapData.y = self.GetComponent<PlayerTempDataComponent>().MapData.bornY;
                    break;
            }
        }

        /// <summary>
        /// 玩家已经准备好进入地图了
        /// </summary>
        /// <param name="self"></param>
        public static void OnReady(this WNPlayer self)
        {
            // OnEndEnterScene runs before ReadyFirst is cleared, so code it triggers still sees
            // the first-ready state.
            self.OnEndEnterScene();
            
            if (self.ReadyFirst)
            {
                self.ReadyFirst = false;
            }
        }
        
        /// <summary>
        /// 玩家登录成功
        /// 登录后就会进行加载地图的操作，大量使用 await 执行异步操作，这样别的地方看似没有加锁，实际上已经处于加锁状态。
        /// 这里有一个漏洞，所以需要加上 ReadyFirst 标记
        /// 一些登录过程中才需要加锁执行的代码，需要加上标记
        /// </summary>
        /// <param name="self"></param>
        public static void OnLogin(this WNPlayer self)
        {
            self.ReadyFirst = true;
            // Registering under GetId is what lets SessionPlayerComponent.GetMyPlayer find this
            // player later.
            self.DomainScene().GetComponent<GamePlayerComponent>().Add(self.GetId(), self);
        }

        /// <summary>
        /// 进入场景结束(加载资源---》进入场景---》进入场景结束)
        /// </summary>
        /// <param name="self"></param>
        public static void OnEndEnterScene(this WNPlayer self)
        {
            // 玩家已经准备过了
            if (self.GetComponent<PlayerTempDataComponent>().MapData.ready)
            {
                // The ready flag makes repeat calls skip the battle-server notifications below.
                // The log falls back to -1 when the player has no map.
                Log.Warning("$OnEndEnterScene跳过 : playerId=" + self.GetId() + ", 玩家场景:" + (self.Map?.MapId ?? -1) + ", 进入场景：" + (self.Map?.MapId ?? -1));
                return;
            }

            // The flag is set before notifying. It is reset to false when the session's
            // SessionPlayerComponent is destroyed, so a reconnect notifies again.
            self.GetComponent<PlayerTempDataComponent>().MapData.ready = true;
            // The player is identified to the battle server by its decimal id string, the same
            // value used as uuid in GetBattleServerBasic.
            self.GetXmdsManager().playerReady(self.GetId().ToString().Trim());
            self.GetXmdsManager().refreshPlayerPKMode(self.GetId().ToString().Trim(), false, 6);
            // autoBattle is keyed by Map.Id, so Map must be non-null here even though the log
            // above allows a null map.
            self.GetXmdsManager().autoBattle(self.Map.Id.ToString().Trim(),self.GetId().ToString().Trim(), true);
        }
        
        private static Dictionary<string, object> GetBattleServerBasic(this WNPlayer self)
        {
            // Forces, title, VIP and similar keys are fixed values. Both serverId and
            // logicServerId are filled from ConstGame.GameServerId.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("name", self.GetName());
            dict.Add("alliesForce", 0);
            dict.Add("force", 1);
            dict.Add("pro", self.GetPro());
            dict.Add("serverId", ConstGame.GameServerId);
            dict.Add("titleId", 0);
            dict.Add("level", self.GetLevel());
            dict.Add("vip", 0);
            dict.Add("upLevel", 1);
            dict.Add("beReward", 0);
            dict.Add("logicServerId", ConstGame.GameServerId);
            dict.Add("sex", self.GetSex());
            dict.Add("uuid", self.GetId().ToString());
            dict.Add("potionAddition", 0);
            return dict;
        }
        
        /// <summary>
        /// 玩家信息格式化战斗服数据
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        public static string ToJSON4EnterScene(this WNPlayer self, Map map)
        {
            // Each argument's position fixes which tuple slot it fills, so reordering them changes
            // the serialized output the battle server receives.
            var jsonData = new MyTuple<Dictionary<string, float>, EmptyJsonObject, List<Struct.SkillInfo>, EmptyJsonObject, EmptyJsonObject, bool, EmptyJsonObject,
                Dictionary<string, object>, string, string, int, bool, Dictionary<string, object>, MyTuple<int, int, int>, int, MyTuple<int>>(
                self.GetComponent<PlayerBtlComponent>().GetBattleServerEffects(),
                new EmptyJsonObject(),
                self.GetComponent<PlayerSkillComponent>().ToJson4BattleServerSkills,
                new EmptyJsonObject(),
                new EmptyJsonObject(),
                false,
                new EmptyJsonObject(),
                self.GetBattleServerBasic(),
                "bs-" + ConstGame.GameServerId,
                self.GetId().ToString(),
                self.BasicProp.TemplateId,
                false,
                self.GetComponent<PlayerTempDataComponent>().GetBattleServerTempData(),
                new MyTuple<int, int, int>(0, 0, 1),
                0, //0为非PK地图 1为在 PK 地图有PK 开关 默认开启 2为在 PK 地图有PK 开关 默认关闭 
                new MyTuple<int>(3) // 选择的脚本行为
            );
            // System.Text.Json skips public fields by default. IncludeFields makes it write them,
            // so values held in fields are not dropped from the JSON.
            var options = new System.Text.Json.JsonSerializerOptions() { IncludeFields = true };
            return System.Text.Json.JsonSerializer.Serialize(jsonData, options);
        }
    }
}
