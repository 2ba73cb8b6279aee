/*
 * Holds a named, system-wide mutex for the object's lifetime. The constructor blocks until the
 * mutex is acquired, and Unlock or Dispose releases and closes it.
 */
using System.Threading;

internal class NamedMutexLock : System.IDisposable
{
    private System.Threading.Mutex mutexObject;

    public NamedMutexLock(string name)
    {
        mutexObject = new System.Threading.Mutex(false, name);
        mutexObject.WaitOne();
    }

    ~NamedMutexLock()
    {
        ReleaseLock(false);
    }

    protected void ReleaseLock(bool disposing)
    {
        if (mutexObject != null)
        {
            try
            {
                mutexObject.ReleaseMutex();
                mutexObject.Close();
            }
            catch { }

            // Clearing the field makes any later call, including the finalizer's, do nothing.
            mutexObject = null;
        }
    }

    public void Unlock()
    {
        ((System.IDisposable)this).Dispose();
    }

    void System.IDisposable.Dispose()
    {
        ReleaseLock(true);
        System.GC.SuppressFinalize(this);
    }

}
