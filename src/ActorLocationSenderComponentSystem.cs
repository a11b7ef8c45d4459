/*
 * Keeps one ActorLocationSenderComponent published as the static Instance and runs its Check on a
 * repeating timer. Awake sets Instance and registers a repeated timer. The timer's invoke type
 * sends each tick to ActorLocationSenderChecker.Run, which calls Check. Destroy clears Instance
 * and removes the timer.
 */
using System;
using System.Collections.Generic;

namespace ET.Server
{
    [Invoke(TimerInvokeType.ActorLocationSenderChecker)]
    [FriendOf(typeof(ActorLocationSenderComponent))]
    [FriendOf(typeof(ActorLocationSender))]
    [FriendOf(typeof(LocationProxyComponent))]
    [FriendOf(typeof(LocationConfirmComponent))]
    public class ActorLocationSenderChecker: ATimer<ActorLocationSenderComponent>
    {
        protected override void Run(ActorLocationSenderComponent self)
        {
            // Exceptions from Check are caught and logged with the component Id instead of leaving
            // the timer callback.
            try
            {
                self.Check();
            }
            catch (Exception e)
            {
                Log.Error($"move timer error: {self.Id}\n{e}");
            }
        }
    }
    
    [ObjectSystem]
    public class ActorLocationSenderComponentAwakeSystem : AwakeSystem<ActorLocationSenderComponent>
    {
        protected override void Awake(ActorLocationSenderComponent self)
        {
            ActorLocationSenderComponent.Instance = self;
            
            // The timer fires every 10000 ms. Its handle is kept in CheckTimer so that Destroy can
            // remove it.
            self.CheckTimer = TimerComponent.Instance.NewRepeatedTimer(10000, TimerInvokeType.ActorLocationSenderChecker, self);
        }
    }
    
    [ObjectSystem]
    public class ActorLocationSenderComponentDestroySystem : DestroySystem<ActorLocationSenderComponent>
    {
        protected override void Destroy(ActorLocationSenderComponent self)
        {
            ActorLocationSenderComponent.Instance = null;
            
            // The null-conditional covers the case where TimerComponent.Instance is already gone
            // during shutdown. Remove takes the CheckTimer handle by ref.
            TimerComponent.Instance?.Remove(ref self.CheckTimer);
        }
    }
}
