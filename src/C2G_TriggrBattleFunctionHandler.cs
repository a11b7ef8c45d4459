/*
 * Passes a client's battle trigger to the player's battle data manager. The trigger id and six
 * values are forwarded unchanged. A missing player gets ERR_PlayerNotExist; otherwise the reply
 * carries nothing from the call.
 */
using System;


namespace ET.Server
{
    [MessageHandler(SceneType.Map)]
    public class C2G_TriggrBattleFunctionHandler : AMRpcHandler<C2G_TriggrBattleFunction, G2C_TriggrBattleFunction>
    {
        protected override async ETTask Run(Session session, C2G_TriggrBattleFunction request, G2C_TriggrBattleFunction response, Action reply)
        {
            WNPlayer player = session.GetComponent<SessionPlayerComponent>().GetMyPlayer();
            if (player == null)
            {
                Log.Debug($"操作错误, player is null");
                response.Error = ErrorCode.ERR_PlayerNotExist;
                reply();
                return;
            }

            WDataCenterX manager = PlayerSystem.GetXmdsManager(player);
            // The manager is given the player id as a trimmed string, so id 42 is passed as "42".
            manager.triggrBattleFunction(PlayerSystem.GetId(player).ToString().Trim(), request.TriggerID, request.Value1, request.Value2, request.Value3, request.Value4, request.Value5, request.Value6);
            reply();
            await ETTask.CompletedTask;
        }
    }
}
