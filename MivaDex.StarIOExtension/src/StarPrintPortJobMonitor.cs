/*
 * Watches the print queues bound to one printer port and raises events as their combined job count
 * rises, falls or reaches zero. Start launches a background thread running loop. Until Stop sets
 * the shared _stop flag, each pass resolves PortName to queues through PrintPortHelper, sums their
 * jobs and writes the total to JobCount. The JobCount setter compares the new total with the last
 * one and picks the event, so handlers run on the monitor thread. Stop waits for the thread and
 * aborts it if it does not end in time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Threading;

namespace MivaDex.StarIOExtension
{
    public class StarPrintPortJobMonitor
    {
        private Thread _thread;

        /// <summary>
        /// Stop sets this flag to end loop, and both Start and Stop clear it again.
        /// </summary>
        private bool _stop = false;

        public string PortName { get; set; }

        /// <summary>
        /// Each read asks the print server again and returns new PrintQueue objects, and loop
        /// disposes each one it receives.
        /// </summary>
        public PrintQueue[] PrintQueues
        {
            get
            {
                return TryGetPrintQueues(PortName);
            }
        }

        public event EventHandler PrintQueueJobIsAdded;

        public event EventHandler PrintQueueJobIsRemoved;

        public event EventHandler PrintQueueAllJobsAreCompleted;

        private int _jobCount;
        public int JobCount
        {
            get
            {
                return _jobCount;
            }

            // An event fires only when the value changes. A rise raises added once, a drop to zero
            // raises all-completed instead of removed, and any other drop raises removed. For
            // example, 3 to 1 raises removed and 1 to 0 raises all-completed, in each case with
            // null event args.
            private set
            {
                var oldValue = _jobCount;
                _jobCount = value;
                
                if (value > oldValue)
                {
                    OnPrintQueueJobIsAdded(null);
                }
                else if (value < oldValue)
                {
                    if (value == 0)
                    {
                        OnPrintQueueAllJobsAreCompleted(null);
                    }
                    else
                    {
                        OnPrintQueueJobIsRemoved(null);
                    }
                }
            }
        }

        public StarPrintPortJobMonitor(string portName)
        {
            this.PortName = portName;
        }

        protected virtual void OnPrintQueueJobIsAdded(EventArgs e)
        {
            EventHandler handler = PrintQueueJobIsAdded;

            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnPrintQueueJobIsRemoved(EventArgs e)
        {
            EventHandler handler = PrintQueueJobIsRemoved;

            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnPrintQueueAllJobsAreCompleted(EventArgs e)
        {
            EventHandler handler = PrintQueueAllJobsAreCompleted;

            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// A port of kind Other or Unspecified, or one whose address fails its check, gives an
        /// empty array. For USB the identifier is used as a queue name. For the other kinds, each
        /// queue whose port name contains the identifier is kept and the rest are disposed. Any
        /// exception returns whatever was gathered so far.
        /// </summary>
        private PrintQueue[] TryGetPrintQueues(string portName)
        {
            var printQueues = new List<PrintQueue>();

            var portType = PrintPortHelper.ParsePortType(portName);
            if (portType == PrintPortHelper.PortType.Other
                || portType == PrintPortHelper.PortType.Unspecified)
            {
                return printQueues.ToArray();
            }

            var portIdentifier = PrintPortHelper.ExtractPortAddress(portType, portName);
            if (portIdentifier == null)
            {
                return printQueues.ToArray();
            }

            PrintServer printServer = null;
            try
            {
                printServer = new PrintServer();

                // If there is a PrintQueue that matches with the port name, it is returned.
                if (portType == PrintPortHelper.PortType.Usb)
                {
                    return new PrintQueue[] { printServer.GetPrintQueue(portIdentifier) };
                }

                // Contains is a case-sensitive substring test, so an identifier also matches a
                // longer port name that includes it.
                foreach (var printQueue in printServer.GetPrintQueues())
                {
                    if (printQueue.QueuePort.Name.Contains(portIdentifier))
                    {
                        printQueues.Add(printQueue);
                    }
                    else
                    {
                        printQueue.Dispose();
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                // The queues handed out keep their own handles, so the server is released here.
                if (printServer != null)
                {
                    printServer.Dispose();
                }
            }

            return printQueues.ToArray();
        }

        // If false is returned, we can not get the job monitor.
        public bool Start()
        {
            bool result = false;

            this._stop = false;

            try
            {
                // A new thread is made only when there is none or the last one has stopped. If one
                // is still running, the method returns false.
                if (this._thread == null
                    || this._thread.ThreadState == ThreadState.Stopped)
                {
                    this._thread = new Thread(loop);
                    this._thread.Name = ResourceStrings.Lookup(9802);
                    // Because the thread runs in the background, a running monitor does not keep
                    // the process alive.
                    this._thread.IsBackground = true;

                    this._thread.Start();

                    result = true;
                }
            }
            catch (Exception) { }

            return result;
        }

        public bool Stop()
        {
            if (this._thread == null)
            {
                return true;
            }

            bool result = false;

            try
            {
                // Only a thread that is not yet stopped or aborted is signalled. It gets up to 5
                // seconds to finish, then is aborted and given 5 more. If it is still alive after
                // that, the thrown exception is caught, false is returned and _thread is kept.
                if ((this._thread.ThreadState & (ThreadState.Stopped | ThreadState.Aborted)) == 0)
                {
                    this._stop = true;
                    if (!this._thread.Join(TimeSpan.FromSeconds(5)))
                    {
                        this._thread.Abort();

                        if (!this._thread.Join(TimeSpan.FromSeconds(5)))
                        {
                            throw new Exception(ResourceStrings.Lookup(9852));
                        }
                    }
                }

                this._thread = null;

                result = true;
            }
            catch (Exception) { }
            finally
            {
                // The flag is reset whether the stop succeeded or not.
                this._stop = false;
            }

            return result;
        }

        private void loop()
        {
            // The flag is checked only between passes, so a stop takes effect after the current
            // pass and its sleep.
            while(_stop == false)
            {
                try
                {
                    var jobCount = 0;

                    // Reading PrintQueues on every pass picks up queues added or removed for the
                    // port. Refresh updates each queue before its jobs are counted.
                    foreach (var printQueue in this.PrintQueues)
                    {
                        printQueue.Refresh();
                        var jobInfos = printQueue.GetPrintJobInfoCollection();
                        jobCount = jobCount + jobInfos.Count();
                        printQueue.Dispose();
                    }

                    this.JobCount = jobCount;
                }
                catch (Exception) { }

                Thread.Sleep(10);
            }
        }
    }
}
