/*
 * Base class for background workers: start runs the subclass's run on a background thread, and
 * Abort only sets m_bAbort, so run has to poll that flag in order to stop.
 */
using System.Threading;
namespace WCSQLDB
{
    abstract class MyThread
    {
        private Thread thread = null;
        protected bool m_bAbort = false;
        public abstract void run();
        public void start()
        {
            if (thread == null)
                thread = new Thread(run);
            thread.IsBackground = true;
            thread.Start();
        }
        public void Abort()
        {
            if (thread != null)
            {
                m_bAbort = true;
            }
        }
        public bool IsAlive()
        {
            if (thread != null)
                return thread.IsAlive;
            return false;
        }
    }
}
