/*
 * HTTP endpoint for /addPlayer in the Http scene. It parses a JSON body for openId, roomId and
 * serverId. When all are valid, it sends an R2G_AddUnitsToMap actor message to the zone-1 game
 * server whose config Id equals serverId. It answers with error 200004 for an empty body or
 * invalid fields, otherwise with an error-free response.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ET.Server
{
    [HttpHandler(SceneType.Http, "/addPlayer")]
    public class HttpCommentHandler : IHttpHandler
    {
        public async ETTask Handle(Entity domain, HttpListenerContext context)
        {
            Log.Debug($"收到http 评论添加玩家回调...");
            HttpDouyinApiCallbackResponse response = new HttpDouyinApiCallbackResponse();
            string body = await HttpHelper.GetBodyParameter(context);
            if (string.IsNullOrEmpty(body))
            {
                response.Error = 200004;
                response.Message = "参数错误";
                HttpHelper.Response(context, response);
                return;
            }
            
            // A missing token makes SelectToken return null, which Convert turns into "" or 0. For
            // example, a body without roomId gives roomId 0 and fails the check below.
            JObject bodyRes = JObject.Parse(body);
            string openid = Convert.ToString(bodyRes.SelectToken("openId"));
            long roomId = Convert.ToInt64(bodyRes.SelectToken("roomId"));
            int serverId = Convert.ToInt32(bodyRes.SelectToken("serverId"));
            
            Log.Debug($"body参数: openid={openid}, roomId={roomId}, serverId={serverId}");

            // 验证http参数
            if (!string.IsNullOrEmpty(openid) && roomId > 0 && serverId > 0)
            {
                // 获取这个区的所有game
                var games = RealmGateAddressHelper.GetAllGame(1);
                // 给指定的服发消息
                foreach (var item in games.Where(config => config != null && config.Id == serverId))
                {
                    // Only the first matching config is used. If no config has Id equal to
                    // serverId, nothing is sent, but a plain response still goes back.
                    long instanceId = item.InstanceId;
                    R2G_AddUnitsToMap request = new R2G_AddUnitsToMap();
                    request.OpenId = openid;
                    request.RoomId = roomId;
                    // The send is not awaited, so the HTTP reply does not wait for the game
                    // server.
                    MessageHelper.SendActor(instanceId, request);
                    break;
                }
            }
            else
            {
                response.Error = 200004;
                response.Message = "参数错误";
                HttpHelper.Response(context, response);
                return;
            }
            
            HttpHelper.Response(context, response);
            
            await ETTask.CompletedTask;
        }
    }
}
