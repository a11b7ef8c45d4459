/*
 * Gives a server scene its battle server connection. On awake it creates one in-process
 * BattleServer, stores it as both the zone-manager and the unit-manager proxy, and registers a
 * callback. The callback routes each event by type to BattleServerEventHelper, after parsing the
 * message as a JSON object, and only logs a warning for an unknown type.
 */
using System;
using BattleIce;
using Newtonsoft.Json.Linq;

namespace ET.Server
{
    public class BattleIceAgentComponent : Entity
    {
        public ZoneManagerPrx IceZoneManager;
        public XmdsManagerPrx IceXmdsManager;
    }

    [FriendOf(typeof (BattleIceAgentComponent))]
    public static class BattleIceAgentComponentSystem
    {
        public class BattleIceAgentComponentAwakeSystem : AwakeSystem<BattleIceAgentComponent>
        {
            protected override void Awake(BattleIceAgentComponent self)
            {
                // The connection to the (in-process) battle server gives both proxies.
                BattleServer server = new BattleServer();
                // Both fields hold the same object, so zone calls and unit calls share its state.
                self.IceZoneManager = server;
                self.IceXmdsManager = server;
                server.SetCallback(new BattleIceCallback());
            }
        }
    }

    // Battle server events arrive here on the main thread.
    public class BattleIceCallback : ZoneManagerCallback
    {
        public void eventNotify(string eventType, string msg)
        {
            // For the four known types, msg must be a JSON object: JObject.Parse throws on
            // anything else before the helper runs.
            switch (eventType)
            {
                case "area":
                    BattleServerEventHelper.AreaBattleServerEvent(JObject.Parse(msg));
                    break;
                case "player":
                    BattleServerEventHelper.PlayerBattleServerEvent(JObject.Parse(msg));
                    break;
                case "task":
                    BattleServerEventHelper.TaskBattleServerEvent(JObject.Parse(msg));
                    break;
                case "mapNotify":
                    BattleServerEventHelper.MapNotifyEvent(JObject.Parse(msg));
                    break;
                default:
                    Log.Warning($"unknown battle server event: {eventType} {msg}");
                    break;
            }
        }
    }
}
