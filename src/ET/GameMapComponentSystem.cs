/*
 * Keeps the map registry: allMaps finds a map by instance id, and rooms finds a map's instance id
 * by room id. Removing a map also drops every room that points to it, and lookups return null when
 * nothing matches.
 */
using ET.Server;
using System.Collections.Concurrent;
using System.Linq;

namespace ET
{
    [FriendOf(typeof(GameMapComponent))]
    public static class GameMapComponentSystem
    {
        // 添加场景
        public static void Add(this GameMapComponent self, Map map, long roomId)
        {
            // TryAdd keeps an existing entry, so a duplicate map id or room id leaves the first
            // mapping in place.
            self.allMaps.TryAdd(map.Id, map);
            self.rooms.TryAdd(roomId, map.Id);
        }

        // 通过instanceId获取Map
        public static Map Get(this GameMapComponent self, long instanceId)
        {
            self.allMaps.TryGetValue(instanceId, out Map map);

            return map;
        }

        // 场景移除
        public static void Remove(this GameMapComponent self, long instanceId)
        {
            self.allMaps.Remove(instanceId);
            // The map's room entries go with it, so a later map can take the room again.
            foreach (long roomId in self.rooms.Where(room => room.Value == instanceId).Select(room => room.Key).ToList())
            {
                self.rooms.Remove(roomId);
            }
        }

        // 获取所有场景
        public static Map[] GetAll(this GameMapComponent self)
        {
            return self.allMaps.Values.ToArray();
        }

        // 通过房间Id获取战斗场景实例
        public static Map GetMapByRoomId(this GameMapComponent self, long roomId)
        {
            self.rooms.TryGetValue(roomId, out long mapId);
            // A missing room leaves mapId at 0, so the method returns null without a map lookup.
            if (mapId > 0)
            {
                return self.Get(mapId);
            }
            return null;
        }


        public class GameMapComponentAwakeSystem : AwakeSystem<GameMapComponent>
        {
            protected override void Awake(GameMapComponent self)
            {
                // Instance points at the most recently awakened component.
                GameMapComponent.Instance = self;
            }
        }
        public class GameMapComponentDestroySystem : DestroySystem<GameMapComponent>
        {
            protected override void Destroy(GameMapComponent self)
            {
            }
        }
    }
}
