/*
 * Logs a client into the map scene by token. After the scene-type check, the session gets a
 * heartbeat, a SessionPlayerComponent and a gate-session mailbox. The trimmed token becomes the
 * room id. A new PlayerInfo is stored on that component and returned to the client as a basic
 * player proto.
 */
using System;
using Newtonsoft.Json.Linq;


namespace ET.Server
{
	[MessageHandler(SceneType.Map)]
	public class C2G_LoginGameHandler : AMRpcHandler<C2G_LoginGame, G2C_LoginGame>
	{
		protected override async ETTask Run(Session session, C2G_LoginGame request, G2C_LoginGame response, Action reply)
		{
			if (SceneHelper.DomainScene(session).SceneType != SceneType.Map)
			{
				Log.Debug($"Game 请求的Scene错误...SceneType={SceneHelper.DomainScene(session).SceneType}");
				session.Dispose();
				return;
			}

			// A token made only of whitespace counts as empty because it is trimmed first.
			if (string.IsNullOrEmpty(request.Token.Trim()))
			{
				Log.Debug($"Game token 登陆超时");
				response.Error = ErrorCode.ERR_AccountOrPasswordError;
				response.Message = "Game token 登陆超时";
				// The reply is sent before the disconnect starts, so the client receives the error
				// code.
				reply();
				DisconnectHelper.Disconnect(session).Coroutine();
				return;
			}
			session.RemoveComponent<SessionAcceptTimeoutComponent>();

			session.AddComponent<HeartBeatComponent, Session>(session);
			
			var sessionPlayerComponent=session.AddComponent<SessionPlayerComponent>();
            sessionPlayerComponent.RoomId = request.Token.Trim();

            // 挂上Mailbox
            session.AddComponent<MailBoxComponent, MailboxType>(MailboxType.GateSession);

            Scene root = SceneHelper.DomainScene(session);
			// The generated id is both the player id and the name suffix; an id of 12345 gives the
			// name "主播-12345".
			long instanceId = IdGenerater.Instance.GenerateUnitId(SceneHelper.DomainZone(root));

            PlayerInfo playerInfo = new PlayerInfo();
			playerInfo.Id = instanceId;
			playerInfo.RoomId=session.GetComponent<SessionPlayerComponent>().RoomId;
            playerInfo.Name = "主播-" + instanceId;
			// Every new player starts with the same values: sex 0, profession 1, level 1 and
			// experience 0.
			playerInfo.Sex = 0;
			playerInfo.Pro = 1;
			playerInfo.Level = 1;
			playerInfo.Exp = 0;

			session.GetComponent<SessionPlayerComponent>().PlayerId = instanceId;
			session.GetComponent<SessionPlayerComponent>().PlayerInfo = playerInfo;
			response.Player=PlayerHelper.PlayerInfoToPlayerBasicProto(playerInfo);
			reply();
			await ETTask.CompletedTask;
		}
    }
}
