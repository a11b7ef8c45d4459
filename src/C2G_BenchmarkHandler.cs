/*
 * Counts benchmark requests on the gate scene and replies to each one at once.
 */
using System;

namespace ET.Server
{
	[MessageHandler(SceneType.Gate)]
	public class C2G_BenchmarkHandler: AMRpcHandler<C2G_Benchmark, G2C_Benchmark>
	{
		protected override async ETTask Run(Session session, C2G_Benchmark request, G2C_Benchmark response, Action reply)
		{
			BenchmarkServerComponent benchmarkServerComponent = session.DomainScene().GetComponent<BenchmarkServerComponent>();
			// The test reads the count before it is incremented, so the log fires on requests 1,
			// 1000001 and so on.
			if (benchmarkServerComponent.Count++ % 1000000 == 0)
			{
				Log.Debug($"benchmark count: {benchmarkServerComponent.Count} {TimeHelper.ClientNow()}");
			}
			reply();
			await ETTask.CompletedTask;
		}
	}
}
