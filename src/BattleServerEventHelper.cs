/*
 * Routes JSON event messages from the battle server by their eventName field. Area events look up
 * their Map by instanceId in GameMapComponent.Instance and pass the message to that map's
 * MapEventComponent. Player, task and map-notify events are written to the debug log as indented
 * JSON.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BattleIce;

namespace ET.Server
{
    public static class BattleServerEventHelper
    {
        public static void AreaBattleServerEvent(JObject msg)
        {
            // instanceId is read with SelectToken and Convert.ToInt64. If the token is missing,
            // Convert.ToInt64 of null gives 0, so the lookup below then uses id 0.
            long instanceId = Convert.ToInt64(msg.SelectToken("instanceId"));
            Map map = GameMapComponent.Instance.Get(instanceId); 
            // With no map for the instance, the event is dropped with a warning that includes the
            // whole message.
            if (map == null)
            {
                Log.Warning($"areaBattleServerEvent no area: {msg}");
                return;
            }
            string eventName = Convert.ToString(msg.SelectToken("eventName"));
            // Each known name goes to one MapEventComponent handler. unitDead and
            // BattleReportEventB2R get both the map and the message, gameOver gets only the map,
            // and the others get only the message.
            switch (eventName)
            {
                case "unitDead":
                    map.GetComponent<MapEventComponent>().OnUnitDead(map, msg);
                    break;
                case "message":
                    map.GetComponent<MapEventComponent>().OnMessageEvent(msg);
                    break;
                case "gameOver":
                    map.GetComponent<MapEventComponent>().OnGameOver(map);
                    break;
                case "pickItem":
                    map.GetComponent<MapEventComponent>().OnPickItem(msg);
                    break;
                case "KillBossEventB2R":
                    map.GetComponent<MapEventComponent>().OnKillBoss(msg);
                    break;
                case "BattleReportEventB2R":
                    map.GetComponent<MapEventComponent>().OnBattleReport(map, msg);
                    break;
                // Any name not listed, including an absent eventName, is logged as an error and
                // otherwise ignored.
                default:
                    Log.Error($"unknown area event: {msg}");
                    break;
            }
        }
        
        public static void PlayerBattleServerEvent(JObject msg)
        {
            // The whole message is serialized with indentation into the debug log before eventName
            // is read.
            Log.Debug($"PlayerBattleServerEvent msg: {JsonConvert.SerializeObject(msg, Formatting.Indented)}");
            string eventName = Convert.ToString(msg.SelectToken("eventName"));
            switch (eventName)
            {
                case "ConsumeItemEventB2R":
                    break;
                case "interActiveItem":
                    break;
                case "changeSceneProgress":
                    break;
                case "TransUnitEventB2R":
                    break;
                case "SummonMountEventB2R":
                    break;
                case "ShowRebirthDialogueB2R":
                    break;
                case "TriggerSceneEventB2R":
                    break;
                case "PlayerExceptionEventB2R":
                    break;
            }
        }
        
        public static void TaskBattleServerEvent(JObject msg)
        {
            Log.Debug($"TaskBattleServerEvent msg: {JsonConvert.SerializeObject(msg, Formatting.Indented)}");
        }
        
        public static void MapNotifyEvent(JObject msg)
        {
            Log.Debug($"MapNotifyEvent msg: {JsonConvert.SerializeObject(msg, Formatting.Indented)}");
        }
    }
}
