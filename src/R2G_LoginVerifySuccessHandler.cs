/*
 * Records a verified login by storing the request's token with its user id in the scene's
 * GameTokenInfoComponent.
 */
using System;

namespace ET.Server
{
	[ActorMessageHandler(SceneType.Map)]
	public class R2G_LoginVerifySuccessHandler : AMActorLocationHandler<Scene, R2G_LoginVerifySuccess>
	{
		protected override async ETTask Run(Scene scene, R2G_LoginVerifySuccess request)
		{
			// 记录登陆请求
			scene.GetComponent<GameTokenInfoComponent>().Add(request.Token, request.UserId);
			await ETTask.CompletedTask;
		}
    }
}
