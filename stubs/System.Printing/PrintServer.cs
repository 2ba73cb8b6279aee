// Stand-in for the Windows print spooler's System.Printing (Mono has none): the local print server
// holds the print queues installed in this process, each with its port and its jobs, so that
// StarPrintPortJobMonitor (MivaDex.StarIOExtension) can count them. Only the members the monitor calls,
// and the ones that install a queue and add or cancel a job.
using System.Collections.Generic;
using System.Linq;

namespace System.Printing
{
	public class PrintServer
	{
		// The queues of the local print server, shared by every PrintServer object.
		static readonly List<PrintQueue> queues = new List<PrintQueue>();

		public PrintQueue InstallPrintQueue(string printQueueName, string portName)
		{
			lock (queues)
			{
				var queue = new PrintQueue(printQueueName, portName);
				queues.RemoveAll(q => q.Name == printQueueName);
				queues.Add(queue);
				return queue;
			}
		}

		public PrintQueue GetPrintQueue(string printQueueName)
		{
			lock (queues)
			{
				PrintQueue queue = queues.FirstOrDefault(q => q.Name == printQueueName);
				if (queue == null)
				{
					throw new InvalidOperationException("No print queue " + printQueueName);
				}
				return queue;
			}
		}

		public IEnumerable<PrintQueue> GetPrintQueues()
		{
			lock (queues)
			{
				return queues.ToArray();
			}
		}

		/// <summary>
		/// The stand-in holds no spooler handle to let go of.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class PrintQueue
	{
		readonly List<PrintSystemJobInfo> jobs = new List<PrintSystemJobInfo>();

		internal PrintQueue(string name, string portName)
		{
			Name = name;
			QueuePort = new PrintPort(portName);
		}

		public string Name { get; private set; }

		public PrintPort QueuePort { get; private set; }

		public PrintSystemJobInfo AddJob(string jobName)
		{
			lock (jobs)
			{
				var job = new PrintSystemJobInfo(this, jobName);
				jobs.Add(job);
				return job;
			}
		}

		internal void Remove(PrintSystemJobInfo job)
		{
			lock (jobs)
			{
				jobs.Remove(job);
			}
		}

		/// <summary>
		/// The stand-in's queue is always current, so there is nothing to fetch again.
		/// </summary>
		public void Refresh()
		{
		}

		public IEnumerable<PrintSystemJobInfo> GetPrintJobInfoCollection()
		{
			lock (jobs)
			{
				return jobs.ToArray();
			}
		}

		/// <summary>
		/// The stand-in holds no spooler handle to let go of.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class PrintPort
	{
		internal PrintPort(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public class PrintSystemJobInfo
	{
		readonly PrintQueue queue;

		internal PrintSystemJobInfo(PrintQueue queue, string name)
		{
			this.queue = queue;
			Name = name;
		}

		public string Name { get; private set; }

		/// <summary>
		/// Takes the job off its queue, as when it has printed or is cancelled.
		/// </summary>
		public void Cancel()
		{
			queue.Remove(this);
		}
	}
}
