/*
 * Forwards a client's battle event message to the battle server of the player's current map, after
 * checking that the session has a player and the message is not empty.
 */
using System;
using System.Text.Json;

// 战斗事件通知
namespace ET.Server
{
    [MessageHandler(SceneType.Map)]
    public class C2G_BattleNotifyHandler : AMRpcHandler<C2G_BattleNotify, G2C_BattleNotify>
    {
        protected override async ETTask Run(Session session, C2G_BattleNotify request, G2C_BattleNotify response, Action reply)
        {
            // 玩家通过会话找到玩家对象
            WNPlayer player = session.GetComponent<SessionPlayerComponent>().GetMyPlayer();
            if (player == null)
            {
                Log.Debug($"操作错误, player is null");
                response.Error = ErrorCode.ERR_NotFoundPlayerError;
                reply();
                return;
            }
            // 客户端没有传递消息内容
            if (string.IsNullOrEmpty(request.Message))
            {
                Log.Debug($"参数错误, request.NameType={request.Message}");
                response.Error = ErrorCode.ERR_GameArgsError;
                reply();
                return;
            }
            // The text is wrapped in a TriggerEventNotify and sent as JSON, keyed by the map id as
            // a string.
            var info = new Struct.TriggerEventNotify();
            info.message = request.Message;
            // 通知战斗服的事件 TriggerEvent
            player.GetXmdsManager().notifyBattleServer(player.Map.Id.ToString(), "TriggerEventR2B", JsonSerializer.Serialize(info));
            reply();
            // Nothing is awaited except an already completed task, so the method ends right after
            // replying.
            await ETTask.CompletedTask;
        }
    }
}
