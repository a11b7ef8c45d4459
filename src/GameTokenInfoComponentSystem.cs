/*
 * Maps login tokens to user ids, and a background timer drops each added token again twenty
 * seconds later.
 */
using System;
using System.Collections.Generic;

namespace ET.Server
{
    [FriendOf(typeof(GameTokenInfoComponent))]
    public static class GameTokenInfoComponentSystem
    {

        public static void Add(this GameTokenInfoComponent self, string token, long userId)
        {
            self.tokenInfo.Add(token, userId);
            self.TimeoutRemoveKey(token).Coroutine();
        }

        public static long Get(this GameTokenInfoComponent self, string token)
        {
            // A missing or expired token yields 0.
            self.tokenInfo.TryGetValue(token, out long userId);
            return userId;
        }

        public static void Remove(this GameTokenInfoComponent self, string token)
        {
            self.tokenInfo.Remove(token);
        }

        /// <summary>
        /// 20 秒后自动过期
        /// </summary>
        private static async ETTask TimeoutRemoveKey(this GameTokenInfoComponent self, string token)
        {
            // The wait is 20 * 1000 ms, after which the token is removed whether or not it was
            // already removed.
            await TimerComponent.Instance.WaitAsync(20 * 1000);
            self.tokenInfo.Remove(token);
        }
    }

}
