/*
 * Builds a WNPlayer under the scene's GamePlayerComponent from a session and a PlayerInfo. The
 * player stores the session and its InstanceId as the actor id, along with the character config
 * for its profession and the create-role, first-entry state. It then gets data, temp data, skill,
 * money and battle components. Each of the last four is initialised through its system's Init
 * right after it is added.
 */
using System;

namespace ET.Server
{
    [FriendOf(typeof(PlayerTempDataComponent))]
    [FriendOf(typeof(PlayerTempDataComponentSystem))]
    [FriendOf(typeof(PlayerSkillComponent))]
    [FriendOf(typeof(PlayerSkillComponentSystem))]
    public static class PlayerFactory
    {
        public static async ETTask<WNPlayer> CreatePlayer(Session session, PlayerInfo playerInfo)
        {
            WNPlayer player = session.DomainScene().GetComponent<GamePlayerComponent>().AddChild<WNPlayer, Session, PlayerInfo>(session, playerInfo);
            player.GameSessionActorId = session.InstanceId;
            player.Session = session;
            player.BasicProp = CharacterConfigCategory.Instance.Get(playerInfo.Pro);
            player.BornType = PlayerBornType.CREATE_ROLE;
            player.EnterState = (int) PlayerEnterType.FIRST_ENTER;
            // PlayerDataComponent is added with the PlayerInfo and the player, and it gets no
            // separate Init call.
            player.AddComponent<PlayerDataComponent, PlayerInfo, WNPlayer>(playerInfo, player);
            PlayerTempDataComponent tempDataComponent = player.AddComponent<PlayerTempDataComponent, WNPlayer>(player);
            PlayerTempDataComponentSystem.Init(tempDataComponent);
            PlayerSkillComponent skillComponent = player.AddComponent<PlayerSkillComponent, WNPlayer>(player);
            PlayerSkillComponentSystem.Init(skillComponent);
            PlayerMoneyComponent moneyComponent = player.AddComponent<PlayerMoneyComponent, WNPlayer>(player);
            PlayerMoneyComponentSystem.Init(moneyComponent);
            PlayerBtlComponent btlComponent = player.AddComponent<PlayerBtlComponent, WNPlayer>(player);
            PlayerBtlComponentSystem.Init(btlComponent);
            // Nothing is really awaited. The method finishes synchronously and is async only so
            // that it can return an ETTask.
            await ETTask.CompletedTask;
            return player;
        }
    }
}
