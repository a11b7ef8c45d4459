/*
 * Helpers for the child scenes of RobotManagerComponent: dispose all children, or one by id.
 * NewRobot completes with null.
 */
using System.Linq;

namespace ET.Server
{
    public static class RobotManagerComponentSystem
    {
        public static async ETTask<Scene> NewRobot(this RobotManagerComponent self, int zone)
        {
            await ETTask.CompletedTask;
            return null;
        }

        public static void RemoveAll(this RobotManagerComponent self)
        {
            // Children are copied to an array first, since disposing an entity may change the
            // collection being enumerated.
            foreach (Entity scene in self.Children.Values.ToArray())
            {
                scene.Dispose();
            }
        }

        public static void Remove(this RobotManagerComponent self, long id)
        {
            // An unknown id or a non-Scene child makes this a no-op.
            self.GetChild<Scene>(id)?.Dispose();
        }

        public static void Clear(this RobotManagerComponent self)
        {
            foreach (Entity entity in self.Children.Values.ToArray())
            {
                entity.Dispose();
            }
        }
    }
}
