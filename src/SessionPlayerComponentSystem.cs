/*
 * Links a session to its player by id. BindPlayerId stores the id at login, and GetMyPlayer looks
 * it up in the domain scene's GamePlayerComponent, where OnLogin registered the player. When the
 * component is destroyed it tears the player down in order. It clears the ready flag and saves the
 * history position. It removes the player from the map and the registry, asks the zone manager to
 * destroy the map's zone, and disposes the player.
 */
namespace ET.Server
{
    [FriendOf(typeof(SessionPlayerComponent))]
    public static class SessionPlayerComponentSystem
    {
        /// <summary>
		/// 只适用于登录时的绑定 绑定玩家实体
		/// </summary>
		/// <param name="self"></param>
		/// <param name="playerId">玩家实体Id</param>
		public static void BindPlayerId(this SessionPlayerComponent self, long playerId)
        {
            Log.Debug($"session玩家绑定组件 绑定玩家id={playerId}");
            self.PlayerId = playerId;
        }
		
        /// <summary>
        /// 获取本人玩家实体
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        public static WNPlayer GetMyPlayer(this SessionPlayerComponent self)
        {
            return self.DomainScene().GetComponent<GamePlayerComponent>().Get(self.PlayerId);
        }
        
        
        public class SessionPlayerComponentAwakeSystem : AwakeSystem<SessionPlayerComponent>
        {
            protected override void Awake(SessionPlayerComponent self)
            {
                Log.Info("创建session玩家绑定组件...");
            }
        }

        public class SessionPlayerComponentDestroySystem : DestroySystem<SessionPlayerComponent>
        {
            protected override void Destroy(SessionPlayerComponent self)
            {
                // A session whose player was never registered has nothing to clean up.
                WNPlayer player = self.GetMyPlayer();
                if (player == null)
                {
                    return;
                }

                Log.Info($"玩家断线了, playerId={self.PlayerId}, name={player.GetName()}");

                // Resetting ready lets a later OnEndEnterScene notify the battle server again.
                player.GetComponent<PlayerTempDataComponent>().MapData.ready = false;
                Map map = player.Map;
                if (map != null)
                {
                    // The history position is synced first, while the player is still on the map,
                    // so the offline location is captured before leaving.
                    map.SyncPlayerHistoryData(player);
                    map.PlayerLeaveRequest(player, false);
                    map.RemovePlayer(player,false);
                    map.DomainScene().GetComponent<GamePlayerComponent>().Remove(player.GetId());
                    // The zone request is keyed by this map's Id string.
                    map.GetZoneManager().destroyZoneRequest(map.Id.ToString());
                }

                // Player is known to be non-null here, so this disposes it.
                player?.Dispose();
            }
        }
    }
}
