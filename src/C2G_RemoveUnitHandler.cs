/*
 * Removes a unit from the player's current map by the unit id the client sends. A missing player
 * gets ERR_PlayerNotExist and an id of zero or less gets ERR_ArgError.
 */
using System;

namespace ET.Server
{
	[MessageHandler(SceneType.Map)]
	public class C2G_RemoveUnitHandler : AMRpcHandler<C2G_RemoveUnit, G2C_RemoveUnit>
	{
		protected override async ETTask Run(Session session, C2G_RemoveUnit request, G2C_RemoveUnit response, Action reply)
		{
			WNPlayer player = session.GetComponent<SessionPlayerComponent>().GetMyPlayer();
			if (player == null)
			{
				Log.Debug($"操作错误, player is null");
				response.Error = ErrorCode.ERR_PlayerNotExist;
				reply();
				return;
			}
            if (request.UnitId <= 0)
            {
                Log.Debug($"参数错误...unitId={request.UnitId}");
                response.Error = ErrorCode.ERR_ArgError;
                reply();
				return;
            }

			// The reply waits until the map removal completes.
			await MapSystem.RemovePointUnit(player.Map, request.UnitId);
            reply();
		}
	}
}
