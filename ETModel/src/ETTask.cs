/*
 * Implements a lightweight awaitable and the builders that let async methods return it. An ETTask
 * is completed once, by SetResult or SetException, which marks it done and then runs every
 * continuation registered through OnCompleted. Awaiting an already completed task runs the
 * continuation at once. The builders start the async body synchronously on the caller, hand each
 * await's MoveNext to the awaited object, and forward the body's outcome to the task they return.
 * ETVoid methods have no task and only log failures, and Coroutine bridges the two by awaiting a
 * task inside an ETVoid method.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace ETModel
{
    /// <summary>
    /// The awaitable task of the game's async code. Continuations run where the task is completed;
    /// work that ends on another thread completes its task on the main thread.
    /// </summary>
    [AsyncMethodBuilder(typeof(ETAsyncTaskMethodBuilder))]
    public class ETTask : ICriticalNotifyCompletion
    {
        /// <summary>
        /// Builds a fresh completed task on every read, so completing one of them again, which
        /// throws, never touches another.
        /// </summary>
        public static ETTask CompletedTask
        {
            get
            {
                var task = new ETTask();
                task.isCompleted = true;
                return task;
            }
        }

        private bool isCompleted;
        private ExceptionDispatchInfo exception;
        /// <summary>
        /// Holds every waiting continuation as one multicast delegate, which is cleared when the
        /// task completes.
        /// </summary>
        private Action continuation;

        public static ETTask Create()
        {
            return new ETTask();
        }

        public bool IsCompleted => this.isCompleted;

        public ETTask GetAwaiter()
        {
            return this;
        }

        public void GetResult()
        {
            // GetResult does not wait. Awaiting code reaches it only after completion, and a
            // stored failure is rethrown with its original stack trace.
            this.exception?.Throw();
        }

        public void SetResult()
        {
            // A second SetResult or SetException throws InvalidOperationException, so each task
            // has exactly one outcome.
            if (this.isCompleted)
            {
                throw new InvalidOperationException("ETTask already completed");
            }
            // The task is marked complete before continuations run, so a continuation that awaits
            // it again or reads IsCompleted sees it finished.
            this.isCompleted = true;
            this.RunContinuation();
        }

        public void SetException(Exception e)
        {
            if (this.isCompleted)
            {
                throw new InvalidOperationException("ETTask already completed");
            }
            this.isCompleted = true;
            this.exception = ExceptionDispatchInfo.Capture(e);
            this.RunContinuation();
        }

        private void RunContinuation()
        {
            // The delegate is detached before it is invoked, so each continuation runs once and
            // the task keeps no reference to its awaiters afterwards.
            Action c = this.continuation;
            this.continuation = null;
            c?.Invoke();
        }

        public void OnCompleted(Action action)
        {
            if (this.isCompleted)
            {
                action();
                return;
            }
            // += chains the callback after earlier ones, so several awaiters of one task resume in
            // the order they registered.
            this.continuation += action;
        }

        public void UnsafeOnCompleted(Action action)
        {
            this.OnCompleted(action);
        }

        /// <summary>
        /// Runs the task without awaiting it; a failure is logged.
        /// </summary>
        public void Coroutine()
        {
            // The ETVoid method starts immediately and awaits this task. If the task fails,
            // GetResult throws inside it, and its builder logs the exception instead of passing it
            // on.
            this.InnerCoroutine().Coroutine();
        }

        private async ETVoid InnerCoroutine()
        {
            await this;
        }
    }

    [AsyncMethodBuilder(typeof(ETAsyncTaskMethodBuilder<>))]
    public class ETTask<T> : ICriticalNotifyCompletion, IETTaskResult
    {
        private bool isCompleted;
        private T result;
        private ExceptionDispatchInfo exception;
        private Action continuation;

        public static ETTask<T> Create()
        {
            return new ETTask<T>();
        }

        public static ETTask<T> FromResult(T value)
        {
            // The task is completed before any awaiter exists, so awaiting it resumes at once with
            // value.
            var task = new ETTask<T>();
            task.SetResult(value);
            return task;
        }

        public bool IsCompleted => this.isCompleted;

        public ETTask<T> GetAwaiter()
        {
            return this;
        }

        public T GetResult()
        {
            this.exception?.Throw();
            return this.result;
        }

        object IETTaskResult.GetResultObject()
        {
            // Boxes value-type results, and a failed task throws here instead.
            return this.GetResult();
        }

        public void SetResult(T value)
        {
            if (this.isCompleted)
            {
                throw new InvalidOperationException("ETTask already completed");
            }
            this.isCompleted = true;
            this.result = value;
            this.RunContinuation();
        }

        public void SetException(Exception e)
        {
            if (this.isCompleted)
            {
                throw new InvalidOperationException("ETTask already completed");
            }
            this.isCompleted = true;
            this.exception = ExceptionDispatchInfo.Capture(e);
            this.RunContinuation();
        }

        private void RunContinuation()
        {
            Action c = this.continuation;
            this.continuation = null;
            c?.Invoke();
        }

        public void OnCompleted(Action action)
        {
            if (this.isCompleted)
            {
                action();
                return;
            }
            this.continuation += action;
        }

        public void UnsafeOnCompleted(Action action)
        {
            this.OnCompleted(action);
        }

        public void Coroutine()
        {
            this.InnerCoroutine().Coroutine();
        }

        private async ETVoid InnerCoroutine()
        {
            await this;
        }
    }

    /// <summary>
    /// A task whose result type is known only at run time (the console awaits these).
    /// </summary>
    public interface IETTaskResult : INotifyCompletion
    {
        bool IsCompleted { get; }
        object GetResultObject();
    }

    /// <summary>
    /// Fire-and-forget async method: nobody awaits it, and a failure is logged.
    /// </summary>
    [AsyncMethodBuilder(typeof(AsyncETVoidMethodBuilder))]
    public struct ETVoid
    {
        /// <summary>
        /// Does nothing: the ETVoid method's body has already started when it was called, so this
        /// call only consumes the returned value.
        /// </summary>
        public void Coroutine()
        {
        }
    }

    public struct ETAsyncTaskMethodBuilder
    {
        private ETTask tcs;

        public static ETAsyncTaskMethodBuilder Create()
        {
            // Creates the task up front so that Task can hand it to the caller before the body
            // finishes.
            return new ETAsyncTaskMethodBuilder { tcs = new ETTask() };
        }

        public ETTask Task => this.tcs;

        public void SetException(Exception exception) => this.tcs.SetException(exception);

        public void SetResult() => this.tcs.SetResult();

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
                where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            // Registers MoveNext with the awaited object. For an ETTask, the body then resumes
            // synchronously inside the SetResult or SetException call that completes it.
            awaiter.OnCompleted(stateMachine.MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
                where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(stateMachine.MoveNext);
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            // Runs the body synchronously up to its first incomplete await. A body with no such
            // await has already completed its task before the caller receives it.
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }
    }

    /// <summary>
    /// Works the same way as ETAsyncTaskMethodBuilder, except that the body's return value is
    /// delivered through SetResult(T).
    /// </summary>
    public struct ETAsyncTaskMethodBuilder<T>
    {
        private ETTask<T> tcs;

        public static ETAsyncTaskMethodBuilder<T> Create()
        {
            return new ETAsyncTaskMethodBuilder<T> { tcs = new ETTask<T>() };
        }

        public ETTask<T> Task => this.tcs;

        public void SetException(Exception exception) => this.tcs.SetException(exception);

        public void SetResult(T result) => this.tcs.SetResult(result);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
                where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(stateMachine.MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
                where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(stateMachine.MoveNext);
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }
    }

    public struct AsyncETVoidMethodBuilder
    {
        public static AsyncETVoidMethodBuilder Create()
        {
            return new AsyncETVoidMethodBuilder();
        }

        /// <summary>
        /// Always the default ETVoid, since there is no task to observe.
        /// </summary>
        public ETVoid Task => default;

        /// <summary>
        /// An exception that escapes a fire-and-forget body ends up only in the log, and no caller
        /// sees it.
        /// </summary>
        public void SetException(Exception exception) => Log.Error(exception);

        public void SetResult()
        {
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
                where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(stateMachine.MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
                where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(stateMachine.MoveNext);
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            // As in the task builders, the body starts at once on the caller's thread.
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }
    }
}
