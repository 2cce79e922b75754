// Stand-in for torneTec.Common.Automation (the XDesk frame's automation library): marshals calls of
// automation clients onto the thread that created the invoker (the user interface thread).
using System.Threading;

namespace torneTec.Common.Automation
{
    /// <summary>
    /// Calls delegates on the thread that created the invoker, through that thread's synchronization context.
    /// </summary>
    public class STAInvoker
    {
        private readonly Thread ownerThread;
        private readonly SynchronizationContext context;

        /// <summary>
        /// A call that returns a value.
        /// </summary>
        public delegate T STACallWrapper<T>();

        /// <summary>
        /// A call without parameters and result.
        /// </summary>
        public delegate void STACallWrapperVoid();

        /// <summary>
        /// A call with one parameter and no result.
        /// </summary>
        public delegate void STACallWrapperVoid<T>(T arg);

        /// <summary>
        /// Creates an invoker bound to the current thread.
        /// </summary>
        public STAInvoker()
        {
            ownerThread = Thread.CurrentThread;
            context = SynchronizationContext.Current;
        }

        /// <summary>
        /// Gets whether the caller is on another thread than the owner thread and the call must be marshalled.
        /// </summary>
        public bool InvokeRequired
        {
            get { return context != null && Thread.CurrentThread != ownerThread; }
        }

        /// <summary>
        /// Calls <paramref name="call"/> on the owner thread and returns its result.
        /// </summary>
        public T Call<T>(STACallWrapper<T> call)
        {
            T result = default;
            Run(() => result = call());
            return result;
        }

        /// <summary>
        /// Calls <paramref name="call"/> on the owner thread.
        /// </summary>
        public void Call(STACallWrapperVoid call)
        {
            Run(() => call());
        }

        /// <summary>
        /// Calls <paramref name="call"/> with <paramref name="arg"/> on the owner thread.
        /// </summary>
        public void Call<T>(STACallWrapperVoid<T> call, T arg)
        {
            Run(() => call(arg));
        }

        private void Run(Action action)
        {
            if (InvokeRequired)
            {
                context.Send(_ => action(), null);
            }
            else
            {
                action();
            }
        }
    }
}
