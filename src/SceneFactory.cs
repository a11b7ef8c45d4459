/*
 * Creates a server Scene of the given SceneType and attaches the components that type needs. Every
 * scene first gets an unordered MailBoxComponent. The switch then adds networking (a router, an
 * HTTP listener or a NetServerComponent) and role components by type, reading addresses and ports
 * from startSceneConfig. Scene types without a case keep only the mailbox.
 */
using System;
using System.Net;

namespace ET.Server
{
    public static class SceneFactory
    {
        public static async ETTask<Scene> CreateServerScene(Entity parent, long id, long instanceId, int zone, string name, SceneType sceneType, StartSceneConfig startSceneConfig = null)
        {
            await ETTask.CompletedTask;
            Scene scene = EntitySceneFactory.CreateScene(id, instanceId, zone, sceneType, name, parent);
            scene.AddComponent<MailBoxComponent, MailboxType>(MailboxType.UnOrderedMessage);
            switch (scene.SceneType)
            {
                case SceneType.LocationServer:
                {
                    // startSceneConfig is dereferenced for LocationServer, GateServer,
                    // GateMatchServer, GameServer and BechmarkServer, so it must be non-null for
                    // those types. The other types may pass null.
                    scene.AddComponent<RouterComponent, IPEndPoint, string>(startSceneConfig.OuterIPPort, startSceneConfig.StartProcessConfig.InnerIP);
                    break;
                }
                case SceneType.GateServer:
                {
                    scene.AddComponent<HttpComponent, string>($"http://+:{startSceneConfig.OuterPort}/");
                    break;
                }
                case SceneType.GateMatchServer:
                {
                    scene.AddComponent<NetServerComponent, IPEndPoint>(startSceneConfig.InnerIPOutPort); 
                    scene.AddComponent<UserSessionComponent>();
                    break;
                }
                case SceneType.GameServer:
                {
                    // GameServerId and a new UUID go into static ConstGame fields. MapHelper
                    // builds the battle server id bs-{GameServerId} from the first, so this must
                    // run before any map is created.
                    ConstGame.GameServerId = startSceneConfig.Id;
                    ConstGame.GameServerUUID = Guid.NewGuid().ToString();
                    
                    scene.AddComponent<NetServerComponent, IPEndPoint>(startSceneConfig.InnerIPOutPort);
                    scene.AddComponent<GameTokenInfoComponent>();
                    scene.AddComponent<GamePlayerComponent>();
                    scene.AddComponent<GameMapComponent>();
                    scene.AddComponent<BattleIceAgentComponent>();
                    scene.AddComponent<ObjectWait>();
                    break;
                }
                case SceneType.Location:
                {
                    scene.AddComponent<LocationComponent>();
                    break;
                }
                case SceneType.Robot:
                {
                    scene.AddComponent<RobotManagerComponent>();
                    break;
                }
                case SceneType.BechmarkServer:
                {
                    scene.AddComponent<BenchmarkServerComponent>();
                    // The benchmark server listens on OuterIPPort, while the gate match and game
                    // servers listen on InnerIPOutPort.
                    scene.AddComponent<NetServerComponent, IPEndPoint>(startSceneConfig.OuterIPPort);
                    break;
                }
                case SceneType.BechmarkClient:
                {
                    scene.AddComponent<BenchmarkClientComponent>();
                    break;
                }
            }
        
            return scene;
        }
    }
}
