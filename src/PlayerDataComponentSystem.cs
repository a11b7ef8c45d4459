/*
 * Holds a player's PlayerInfo record together with its owning WNPlayer, both set at awake. Save
 * writes that record to the zone database and does nothing when Data is null.
 */
namespace ET.Server
{
    [FriendOf(typeof (PlayerDataComponent))]
    public static class PlayerDataComponentSystem
    {
        public class PlayerDataComponentAwakeSystem : AwakeSystem<PlayerDataComponent, PlayerInfo, WNPlayer>
        {
            protected override void Awake(PlayerDataComponent self, PlayerInfo info, WNPlayer player)
            {
                Log.Info("创建玩家基础数据组件...");
                self.Player = player;
                self.Data = info;
            }
        }

        public class PlayerDataComponentDestroySystem : DestroySystem<PlayerDataComponent>
        {
            protected override void Destroy(PlayerDataComponent self)
            {
            }
        }

        public static async ETTask Save(this PlayerDataComponent self)
        {
            if (self.Data != null)
            {
                // The record's Id is overwritten with the player's id before each save, so the
                // stored document is keyed by that player.
                self.Data.Id = self.Player.GetId();
                await DBComponentSystem.Save(DBManagerComponent.Instance.GetZoneDB(self.DomainZone()), self.Data);
            }
        }
    }
}
