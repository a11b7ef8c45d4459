/*
 * Robot test case and helpers that create robot scenes concurrently. The batch methods start count
 * tasks that each append their scene to the shared list, then wait for all of them. A failing
 * robot is logged and left out. The creators shown complete at once with null, so the list
 * receives null entries.
 */
using System;
using System.Collections.Generic;

namespace ET.Server
{
	/// <summary>
	/// Registered as robot case 1; its Run completes without doing anything.
	/// </summary>
	[Invoke(1)]
	public class RobotCase_FirstCase: ARobotCase
	{
		protected override async ETTask Run(RobotCase robotCase)
		{
            await ETTask.CompletedTask;
		}
	}
	
	public static class RobotCaseSystem
	{
		public static async ETTask NewRobot(this RobotCase self, int count, List<Scene> scenes)
		{
			ETTask[] tasks = new ETTask[count];
			for (int i = 0; i < count; ++i)
			{
				tasks[i] = self.NewRobot(scenes);
			}

			await ETTaskHelper.WaitAll(tasks);
		}

		private static async ETTask NewRobot(this RobotCase self, List<Scene> scenes)
		{
			try
			{
				scenes.Add(await self.NewRobot());
			}
			catch (Exception e)
			{
				// Catching here keeps one failing robot from faulting the WaitAll over the whole
				// batch.
				Log.Error(e);
			}
		}

		public static async ETTask NewZoneRobot(this RobotCase self, int zone, int count, List<Scene> scenes)
		{
			ETTask[] tasks = new ETTask[count];
			for (int i = 0; i < count; ++i)
			{
				// Each robot gets its own zone: zone 5 with count 3 creates robots for zones 5, 6
				// and 7.
				tasks[i] = self.NewZoneRobot(zone + i, scenes);
			}

			await ETTaskHelper.WaitAll(tasks);
		}

		private static async ETTask NewZoneRobot(this RobotCase self, int zone,  List<Scene> scenes)
		{
			try
			{
				scenes.Add(await self.NewRobot(zone));
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
		}

		public static async ETTask<Scene> NewRobot(this RobotCase self, int zone)
		{
			// The name is built from the zone, for example "Robot_5".
			return await self.NewRobot(zone, $"Robot_{zone}");
		}

		public static async ETTask<Scene> NewRobot(this RobotCase self, int zone, string name)
		{
            await ETTask.CompletedTask;

            return null;
		}
		
		private static async ETTask<Scene> NewRobot(this RobotCase self)
		{
            await ETTask.CompletedTask;

            return null;
		}
	}
}
