/*
 * Hides thread creation behind IFactory, so callers get an IThread from the shared Factory.I. Each
 * thread it creates is marked as a background thread at construction and receives its parameter
 * when Start is called.
 */
using System.Threading;

namespace MivaDex.Helpers.Threading
{
    public interface IFactory
    {
        IThread New_Thread(ParameterizedThreadStart start);
    }

    public interface IThread
    {
        void Start(object parameter);
    }

    public class Factory : IFactory
    {
        private Factory() { }
        IThread IFactory.New_Thread(ParameterizedThreadStart start)
        {
            return new BackgroundThread(start);
        }

        /// <summary>
        /// The constructor is private, so this field holds the only instance.
        /// </summary>
        public static IFactory I = new Factory();

    }

    /// <summary>
    /// A background thread: it does not keep the program alive once its windows are closed.
    /// </summary>
    class BackgroundThread : IThread
    {
        private Thread thread;

        public BackgroundThread(ParameterizedThreadStart start)
        {
            this.thread = new Thread(start);
            this.thread.IsBackground = true;
        }

        void IThread.Start(object parameter)
        {
            this.thread.Start(parameter);
        }
    }
}
