/*
 * Holds the players of a scene keyed by player id, with add, lookup, removal and a snapshot of all
 * players.
 */
using ET.Server;
using System.Collections.Concurrent;
using System.Linq;

namespace ET
{
    [FriendOf(typeof(GamePlayerComponent))]
    public static class GamePlayerComponentSystem
    {
        // 添加玩家
        public static void Add(this GamePlayerComponent self, long playerId, WNPlayer player)
        {
            // Assigning through the indexer replaces any player already stored under the same id.
            self.idPlayers[playerId] = player;
        }

        // 获取某个单一玩家
        public static WNPlayer Get(this GamePlayerComponent self, long id)
        {
            self.idPlayers.TryGetValue(id, out WNPlayer player);
            // An unknown id yields null.
            return player;
        }

        // 移除角色
        public static void Remove(this GamePlayerComponent self, long id)
        {
            self.idPlayers.Remove(id);
        }

        // 获取所有角色
        public static WNPlayer[] GetAll(this GamePlayerComponent self)
        {
            // Returns a copied array, so callers can iterate over it while players are added or
            // removed.
            return self.idPlayers.Values.ToArray();
        }

        public class GamePlayerComponentAwakeSystem : AwakeSystem<GamePlayerComponent>
        {
            protected override void Awake(GamePlayerComponent self)
            {
            }
        }
        public class GamePlayerComponentDestroySystem : DestroySystem<GamePlayerComponent>
        {
            protected override void Destroy(GamePlayerComponent self)
            {

            }
        }

    }
}
