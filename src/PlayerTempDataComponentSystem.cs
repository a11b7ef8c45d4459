/*
 * Lifecycle and helpers for PlayerTempDataComponent, which holds one player's PlayerMapInfo:
 * current, born and history positions plus HP and MP. Awake stores the owning player. Init creates
 * MapData with defaults. The Sync methods each overwrite one group of fields.
 * GetBattleServerTempData packs the current group for ToJSON4EnterScene, and Save writes MapData
 * to the zone DB. Init must run before any Sync or Get method, since they all dereference MapData.
 */
using System.Collections.Generic;
using BattleIce;

namespace ET.Server
{
    /// <summary>
    /// 玩家临时数据，不会保存到数据库中
    /// </summary>
    [FriendOf(typeof(PlayerTempDataComponent))]
    public static class PlayerTempDataComponentSystem
    {
        public class PlayerTempDataComponentAwakeSystem : AwakeSystem<PlayerTempDataComponent, WNPlayer>
        {
            protected override void Awake(PlayerTempDataComponent self, WNPlayer player)
            {
                Log.Info("创建玩家临时数据组件...");
                // This back-reference is what Save and GetBattleServerTempData use to reach the
                // player's id and battle components.
                self.Player = player;
            }
        }
        
        
        public class PlayerTempDataComponentDestroySystem : DestroySystem<PlayerTempDataComponent>
        {
            protected override void Destroy(PlayerTempDataComponent self)
            {
            }
        }
        
        /// <summary>
        ///  初始化玩家坐标
        /// </summary>
        /// <param name="self"></param>
        public static void Init(this PlayerTempDataComponent self)
        {
            // Init replaces any existing MapData, so born and history fields set earlier are lost.
            self.MapData = new PlayerMapInfo();
            self.MapData.mapId = 10098;
            self.MapData.x = 230;
            self.MapData.y = 100;
            self.MapData.direction = 1.5707964f;
            self.MapData.hp = 999999;
            self.MapData.mp = 999999;
        }
        
        /// <summary>
        ///  实时保存玩家坐标
        /// </summary>
        /// <param name="self"></param>
        private static async ETTask Save(this PlayerTempDataComponent self)
        {
            if (self.MapData == null)
            {
                Log.Debug("保存玩家临时数据组件数据, Data is null");
                return;
            }

            // MapData.Id is set to the player id so the saved record is keyed by the player.
            self.MapData.Id = self.Player.GetId();
            await DBManagerComponent.Instance
                .GetZoneDB(self.DomainZone()).Save(self.Player.GetId(), self.MapData);
        }
        
        
        /// <summary>
        /// 同步出生位置信息
        /// </summary>
        /// <param name="self"></param>
        /// <param name="bornX"></param>
        /// <param name="bornY"></param>
        /// <param name="bornAreaId"></param>
        public static void SyncBornData(this PlayerTempDataComponent self, float bornX, float bornY, int bornAreaId)
        {
            self.MapData.bornX = bornX;
            self.MapData.bornY = bornY;
            // bornMapInstanceId is not set here, although InitBornData's RESPAWN case reads it.
            self.MapData.bornMapId = bornAreaId;
        }

        /// <summary>
        /// 同步当前玩家位置到玩家的bean数据但不马上保存到数据库,玩家下线再保存
        /// </summary>
        /// <param name="self"></param>
        /// <param name="areaId"></param>
        /// <param name="instanceId"></param>
        public static void SyncNowData(this PlayerTempDataComponent self, int areaId, long instanceId, GetPlayerData data)
        {
            // Only the current-position group is overwritten; born and history fields keep their
            // values.
            self.MapData.x = data.x;
            self.MapData.y = data.y;
            self.MapData.direction = data.direction;
            self.MapData.hp = data.hp;
            self.MapData.mp = data.mp;
            self.MapData.mapId = areaId;
            self.MapData.mapInstanceId = instanceId;
        }
        
        /// <summary>
        /// 同步上下线位置
        /// 不会立即保存数据到db 只会在玩家下线时才会真正保存下线时的坐标位置
        /// </summary>
        /// <param name="self"></param>
        /// <param name="prop"></param>
        /// <param name="instanceId"></param>
        /// <param name="data"></param>
        public static void SyncHistoryData(this PlayerTempDataComponent self, MapConfig prop, long instanceId, GetPlayerData data)
        {
            // History keeps position, direction and map but not HP or MP; it is what
            // PlayerBornType.LAST restores.
            self.MapData.historyX = data.x;
            self.MapData.historyY = data.y;
            self.MapData.historyDirection = data.direction;
            self.MapData.historyMapId = prop.Id;
            self.MapData.historyMapInstanceId = instanceId;
        }
        
        /// <summary>
        /// 获取上下线坐标格式 Dictionary<string, float[]>
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetBattleServerTempData(this PlayerTempDataComponent self)
        {
            var dict = new Dictionary<string, object>();
            dict.Add("x", self.MapData.x);
            dict.Add("y", self.MapData.y);
            dict.Add("direction", self.MapData.direction);
            // HP值为做了耗血的玩家打回来的值，0或空则读取默认值
            dict.Add("hp",self.MapData.hp > 0 ?  self.MapData.hp : self.Player.GetComponent<PlayerBtlComponent>().GetAllInflus(PlayerBtlData.HP)); 
            dict.Add("mp", self.MapData.mp);
            return dict;
        }
    }
}
