/*
 * Builds the root scene when the server process starts. Shared components are added first, and
 * then the process's app type decides what else runs. The all-in-one server opens its inner
 * network port and creates every scene configured for this process. The watcher starts its watcher
 * component and listens on the machine's watcher port, and other types add nothing more. A console
 * component is added last when the console option is 1.
 */
using System.Collections.Generic;
using System.Net;

namespace ET.Server
{
	[Event(SceneType.Init)]
	public class EntryEvent2_InitServer: BEvent<EventType.EntryEvent2>
	{
		protected override async ETTask OnEvent(EventType.EntryEvent2 args)
		{
			Root.Instance.Scene.AddComponent<AIDispatcherComponent>(active:false);

			Root.Instance.Scene.AddComponent<ActorMessageSenderComponent>(active:false);
			Root.Instance.Scene.AddComponent<ActorLocationSenderComponent>(active:false);
			Root.Instance.Scene.AddComponent<LocationProxyComponent>(active:false);
			Root.Instance.Scene.AddComponent<ActorMessageDispatcherComponent>(active:false);

			Root.Instance.Scene.AddComponent<ServerSceneManagerComponent>(active:false);
			
			Root.Instance.Scene.AddComponent<RobotCaseComponent>(active:false);

			Root.Instance.Scene.AddComponent<DBManagerComponent>(active:false);

			// It is looked up for every app type, though only the AllServer branch reads it.
			StartProcessConfig startProcessConfig = StartProcessConfigCategory.Instance.Get(Options.Instance.Process);
			Log.Debug($"AppType: {Options.Instance.AppType}");
			switch(Options.Instance.AppType)
			{
				case AppType.AllServer:
				{
					Root.Instance.Scene.AddComponent<NetInnerComponent, IPEndPoint>(startProcessConfig.InnerIPPort, active:false); // 内网监听

					List<StartSceneConfig> processScenes = StartSceneConfigCategory.Instance.GetByProcess(Options.Instance.Process);
					// Scenes are created one after another in config order, each awaited before
					// the next. ServerSceneManagerComponent was added above, before its Instance
					// is read here.
					foreach (StartSceneConfig startConfig in processScenes)
					{
						await SceneFactory.CreateServerScene(ServerSceneManagerComponent.Instance, startConfig.Id, startConfig.InstanceId, startConfig.Zone,
							startConfig.Name, startConfig.Type, startConfig);
					}
					break;
				}
                case AppType.Watcher:
	                StartMachineConfig startMachineConfig = WatcherHelper.GetThisMachineConfig();
					WatcherComponent watcherComponent = Root.Instance.Scene.AddComponent<WatcherComponent>(active: false);
					WatcherComponentSystem.Start(watcherComponent, Options.Instance.CreateScenes);
					
					Root.Instance.Scene.AddComponent<NetInnerComponent, IPEndPoint>(
						NetworkHelper.ToIPEndPoint(startMachineConfig.InnerIP + ":" + startMachineConfig.WatcherPort), active: false);
					break;
				default:
					break;
			}
			
			if (Options.Instance.Console == 1)
			{
				Root.Instance.Scene.AddComponent<ConsoleComponent>(active:false);
			}
		}
	}
}
