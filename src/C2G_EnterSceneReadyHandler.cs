/*
 * Signals readiness in the map scene by notifying the scene's ObjectWait with Wait_PlayerReady.
 * When the session has a player, it then runs the player's ready step and, if that player is on a
 * map, the map event component's ready hook. The reply carries no error.
 */
using System;

namespace ET.Server
{
    [MessageHandler(SceneType.Map)]
    public class C2G_EnterSceneReadyHandler : AMRpcHandler<C2G_EnterSceneReady, G2C_EnterSceneReady>
    {
        protected override async ETTask Run(Session session, C2G_EnterSceneReady request, G2C_EnterSceneReady response, Action reply)
        {
            Scene scene=SceneHelper.DomainScene(session);
            scene.GetComponent<ObjectWait>().Notify(new Wait_PlayerReady()); 
			WNPlayer player = session.GetComponent<SessionPlayerComponent>().GetMyPlayer();
            if (player != null)
            {
                PlayerSystem.OnReady(player);
            }
            // The null-conditional lets a session without a player skip the map hook.
            if (player?.Map != null)
            {
                MapEventComponentSystem.OnReady(player.Map.GetComponent<MapEventComponent>(), player);
            }
            reply();
            await ETTask.CompletedTask;
        }
    }
}
