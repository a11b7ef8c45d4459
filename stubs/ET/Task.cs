// Stand-in of the game framework: tasks, main-thread loop, timers, time, log, random, the start.
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace ET
{
    [AsyncMethodBuilder(typeof(ETAsyncTaskMethodBuilder))]
    public class ETTask : ICriticalNotifyCompletion
    {
        public static ETTask CompletedTask { get; } = new ETTask { completed = true };

        private bool completed;
        private ExceptionDispatchInfo exception;
        private Action continuation;

        public static ETTask Create()
        {
            return new ETTask();
        }

        public ETTask GetAwaiter() => this;

        public bool IsCompleted => this.completed;

        public void GetResult()
        {
            this.exception?.Throw();
        }

        /// <summary>
        /// Completing twice is not checked here. A second call sets the flag again and runs only
        /// the continuations added since the first. ET's ETTask throws InvalidOperationException
        /// when it is completed after it has already completed.
        /// </summary>
        public void SetResult()
        {
            this.completed = true;
            Action c = this.continuation;
            this.continuation = null;
            c?.Invoke();
        }

        public void SetException(Exception e)
        {
            this.exception = ExceptionDispatchInfo.Capture(e);
            this.SetResult();
        }

        public void OnCompleted(Action action)
        {
            if (this.completed)
            {
                action();
                return;
            }
            this.continuation += action;
        }

        public void UnsafeOnCompleted(Action action) => this.OnCompleted(action);

        // Fire and forget; an exception is logged.
        public void Coroutine()
        {
            this.OnCompleted(() =>
            {
                if (this.exception != null)
                {
                    Log.Error(this.exception.SourceException);
                }
            });
        }
    }

    [AsyncMethodBuilder(typeof(ETAsyncTaskMethodBuilder<>))]
    public class ETTask<T> : ICriticalNotifyCompletion
    {
        private bool completed;
        private T result;
        private ExceptionDispatchInfo exception;
        private Action continuation;

        public static ETTask<T> Create()
        {
            return new ETTask<T>();
        }

        public ETTask<T> GetAwaiter() => this;

        public bool IsCompleted => this.completed;

        public T GetResult()
        {
            this.exception?.Throw();
            return this.result;
        }

        /// <summary>
        /// This is unchecked as in the non-generic task, while ET throws on a second completion. A
        /// later SetResult or SetException here also replaces the stored result, and any
        /// continuations added since the first completion run again.
        /// </summary>
        public void SetResult(T value)
        {
            this.result = value;
            this.completed = true;
            Action c = this.continuation;
            this.continuation = null;
            c?.Invoke();
        }

        public void SetException(Exception e)
        {
            this.exception = ExceptionDispatchInfo.Capture(e);
            this.SetResult(default);
        }

        public void OnCompleted(Action action)
        {
            if (this.completed)
            {
                action();
                return;
            }
            this.continuation += action;
        }

        public void UnsafeOnCompleted(Action action) => this.OnCompleted(action);
    }

    // The state machine is boxed once, on its first real await.
    internal sealed class StateMachineBox<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine StateMachine;

        public void MoveNext() => this.StateMachine.MoveNext();

        public static Action Box(ref TStateMachine stateMachine, ref Action moveNext)
        {
            if (moveNext == null)
            {
                StateMachineBox<TStateMachine> box = new StateMachineBox<TStateMachine>();
                moveNext = box.MoveNext;
                box.StateMachine = stateMachine;
            }
            return moveNext;
        }
    }

    public struct ETAsyncTaskMethodBuilder
    {
        private ETTask task;
        private Action moveNext;

        public static ETAsyncTaskMethodBuilder Create() => new ETAsyncTaskMethodBuilder { task = new ETTask() };

        public ETTask Task => this.task;

        public void SetResult() => this.task.SetResult();

        public void SetException(Exception e) => this.task.SetException(e);

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
                where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(StateMachineBox<TStateMachine>.Box(ref stateMachine, ref this.moveNext));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
                where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(StateMachineBox<TStateMachine>.Box(ref stateMachine, ref this.moveNext));
        }
    }

    public struct ETAsyncTaskMethodBuilder<T>
    {
        private ETTask<T> task;
        private Action moveNext;

        public static ETAsyncTaskMethodBuilder<T> Create() => new ETAsyncTaskMethodBuilder<T> { task = new ETTask<T>() };

        public ETTask<T> Task => this.task;

        public void SetResult(T value) => this.task.SetResult(value);

        public void SetException(Exception e) => this.task.SetException(e);

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
                where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(StateMachineBox<TStateMachine>.Box(ref stateMachine, ref this.moveNext));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
                where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(StateMachineBox<TStateMachine>.Box(ref stateMachine, ref this.moveNext));
        }
    }

    public static class ETTaskHelper
    {
        // The tasks are already running, so awaiting them in turn waits for all.
        public static async ETTask WaitAll(ETTask[] tasks)
        {
            foreach (ETTask task in tasks)
            {
                await task;
            }
        }
    }

    // The main thread's queue: I/O continuations and posted work run in Entry.Run's loop.
    public class ThreadSynchronizationContext : SynchronizationContext
    {
        public static ThreadSynchronizationContext Instance { get; } = new ThreadSynchronizationContext();

        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        public override void Post(SendOrPostCallback callback, object state)
        {
            this.queue.Enqueue(() => callback(state));
        }

        // From any thread: runs work on the main thread and hands back its result.
        public Task<T> Run<T>(Func<ETTask<T>> work)
        {
            TaskCompletionSource<T> tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            this.Post(_ => Wrap().Coroutine(), null);
            return tcs.Task;

            async ETTask Wrap()
            {
                try
                {
                    tcs.SetResult(await work());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            }
        }

        public void Update()
        {
            while (this.queue.TryDequeue(out Action action))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }
        }
    }

    public static class Entry
    {
        public static void Init(string[] args)
        {
            Options.Instance = Options.Parse(args);
            SynchronizationContext.SetSynchronizationContext(ThreadSynchronizationContext.Instance);
            EventSystem.Scan(typeof(Entry).Assembly);
            new Root().Scene.AddComponent<TimerComponent>();
        }

        public static void Run()
        {
            while (true)
            {
                ThreadSynchronizationContext.Instance.Update();
                TimerComponent.Instance?.Update();
                Thread.Sleep(1);
            }
        }

        public static void Start(string[] args)
        {
            Init(args);
            EventSystem.Publish(Root.Instance.Scene, new EventType.EntryEvent2());
            Run();
        }
    }

    public static class TimerInvokeType
    {
        public const int ActorLocationSenderChecker = 1;
    }

    public interface ITimer
    {
        void Handle(object args);
    }

    public abstract class ATimer<T> : ITimer where T : class
    {
        public void Handle(object args) => this.Run(args as T);

        protected abstract void Run(T t);
    }

    public class TimerAction
    {
        public long Time;
        public long Interval;
        public int Type;
        public object Args;
        public ETTask Tcs;
    }

    public class TimerComponent : Entity
    {
        public static TimerComponent Instance;
        public Dictionary<long, TimerAction> Timers = new Dictionary<long, TimerAction>();
        public List<long> Due = new List<long>();
        public long IdGenerator;
    }

    public static class TimerComponentSystem
    {
        public class TimerComponentAwakeSystem : AwakeSystem<TimerComponent>
        {
            protected override void Awake(TimerComponent self)
            {
                TimerComponent.Instance = self;
            }
        }

        public class TimerComponentDestroySystem : DestroySystem<TimerComponent>
        {
            protected override void Destroy(TimerComponent self)
            {
                TimerComponent.Instance = null;
            }
        }

        public static void Update(this TimerComponent self)
        {
            long now = TimeHelper.ServerNow();
            foreach ((long id, TimerAction action) in self.Timers)
            {
                if (action.Time <= now)
                {
                    self.Due.Add(id);
                }
            }
            foreach (long id in self.Due)
            {
                if (!self.Timers.TryGetValue(id, out TimerAction action))
                {
                    continue;
                }
                if (action.Tcs != null)
                {
                    self.Timers.Remove(id);
                    action.Tcs.SetResult();
                    continue;
                }
                action.Time = now + action.Interval;
                try
                {
                    EventSystem.Timers[action.Type].Handle(action.Args);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }
            self.Due.Clear();
        }

        public static ETTask WaitAsync(this TimerComponent self, long ms)
        {
            ETTask tcs = ETTask.Create();
            self.Timers.Add(++self.IdGenerator, new TimerAction { Time = TimeHelper.ServerNow() + ms, Tcs = tcs });
            return tcs;
        }

        public static long NewRepeatedTimer(this TimerComponent self, long ms, int type, object args)
        {
            self.Timers.Add(++self.IdGenerator, new TimerAction { Time = TimeHelper.ServerNow() + ms, Interval = ms, Type = type, Args = args });
            return self.IdGenerator;
        }

        public static bool Remove(this TimerComponent self, ref long id)
        {
            bool removed = self.Timers.Remove(id);
            id = 0;
            return removed;
        }
    }

    public static class TimeHelper
    {
        public static long ClientNow() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        /// <summary>
        /// ServerNow is only the local clock, so it always equals ClientNow in this stub. ET's
        /// version adds the server-minus-client time offset it learns from the server.
        /// </summary>
        public static long ServerNow() => ClientNow();

        public static long ClientNowSeconds() => ClientNow() / 1000;
    }

    public static class Log
    {
        private static void Write(string level, string message)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}");
        }

        public static void Debug(string message) => Write("DEBUG", message);

        public static void Info(string message) => Write("INFO", message);

        public static void Warning(string message) => Write("WARNING", message);

        public static void Error(string message) => Write("ERROR", message);

        public static void Error(Exception e) => Write("ERROR", e.ToString());
    }

    public static class RandomGenerator
    {
        public static int RandomNumber(int lower, int upper) => Random.Shared.Next(lower, upper);

        public static T RandomArray<T>(T[] array) => array[RandomNumber(0, array.Length)];
    }
}
