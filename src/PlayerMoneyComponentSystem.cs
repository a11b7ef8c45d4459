/*
 * Holds only the owning player, set at awake. Init does nothing, and Save completes at once
 * without writing anything.
 */
namespace ET.Server
{
    [FriendOf(typeof (PlayerMoneyComponent))]
    public static class PlayerMoneyComponentSystem
    {
        public class PlayerMoneyComponentAwakeSystem : AwakeSystem<PlayerMoneyComponent, WNPlayer>
        {
            protected override void Awake(PlayerMoneyComponent self, WNPlayer player)
            {
                Log.Info("创建玩家货币组件...");
                self.Player = player;
            }
        }

        public class PlayerMoneyComponentDestroySystem : DestroySystem<PlayerMoneyComponent>
        {
            protected override void Destroy(PlayerMoneyComponent self)
            {
            }
        }

        public static void Init(this PlayerMoneyComponent self)
        {
        }

        public static async ETTask Save(this PlayerMoneyComponent self)
        {
            // Returns an already completed task, so awaiting Save has no effect.
            await ETTask.CompletedTask;
        }
    }
}
