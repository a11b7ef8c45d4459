/*
 * Keeps UserSessionComponent's map from user id to session instance id. Add inserts a new entry or
 * overwrites an existing one, Get returns 0 for an unknown user, Remove ignores unknown ids, and
 * Destroy clears the map.
 */
using System.Collections.Generic;

namespace ET.Server
{
    [FriendOf(typeof(UserSessionComponent))]
    public static class UserSessionComponentSystem
    {
        public static long Get(this UserSessionComponent self, long userId)
        {
            // Get returns 0 for a missing user, so a stored instance id of 0 cannot be told apart
            // from no entry.
            if (!self.UserSession.TryGetValue(userId, out var value))
            {
                return 0;
            }
            return value;
        }
        
        public static void Add(this UserSessionComponent self, long userId, long instanceId)
        {
            // A newer session replaces the older one: adding user 7 with A and then B makes Get(7)
            // return B.
            if (self.UserSession.ContainsKey(userId))
            {
                self.UserSession[userId] = instanceId;
            }
            else
            {
                self.UserSession.Add(userId, instanceId);
            }
        }

        public static void Remove(this UserSessionComponent self, long userId)
        {
            if (self.UserSession.ContainsKey(userId))
            {
                self.UserSession.Remove(userId);
            }
        }
        
        public class UserSessionComponentDestroySystem : DestroySystem<UserSessionComponent>
        {
            protected override void Destroy(UserSessionComponent self)
            {
                self.UserSession.Clear();
            }
        }
    }
}
