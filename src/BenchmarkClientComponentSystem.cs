/*
 * On awake, launches fifty fire-and-forget Start coroutines, and each one finishes at once by
 * awaiting an already completed task.
 */
namespace ET.Server
{
	public static class BenchmarkClientComponentSystem
	{
		public class AwakeSystem : AwakeSystem<BenchmarkClientComponent>
		{
			protected override void Awake(BenchmarkClientComponent self)
			{
				for (int i = 0; i < 50; i++)
				{
					Start(self).Coroutine();
				}
			}
		}

		private static async ETTask Start(this BenchmarkClientComponent self)
		{
			await ETTask.CompletedTask;
		}
	}
}
