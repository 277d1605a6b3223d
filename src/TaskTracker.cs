using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TorbeRo.Base.StreamImpl;

/// <summary>
/// Starts background tasks and lets a caller block until every started task has finished.
/// </summary>
internal class TaskTracker
{
	private List<Task> Threads = new List<Task>();

	public TaskTracker()
	{
	}

	public void StartTask(Action action, ICancelable flag)
	{
		Task thread;
		// Adding inside the lock keeps the list consistent with WaitForAll, which scans it under
		// the same lock.
		lock (Threads)
		{
			thread = Task.Factory.StartNew(action);
			// Every task pulses the waiter on finish, including after a fault or cancellation.
			thread.ContinueWith(HandleFinish);
			Threads.Add(thread);
		}
	}

	/// <summary>
	/// Removes finished tasks and waits on the lock for each pulse until none remain unfinished.
	/// </summary>
	public void WaitForAll()
	{
		int cnt;
		lock (Threads)
		{
			do
			{
				cnt = 0;
				List<Task> remove = new List<Task>();
				foreach (Task thread in Threads)
				{
					if (thread.IsCompleted)
					{
						remove.Add(thread);
					}
					else
					{
						cnt++;
						// Monitor.Wait releases the lock, so HandleFinish can pulse and StartTask
						// can add tasks during the wait.
						Monitor.Wait(Threads);
						break;
					}
				}
				foreach (Task thread in remove)
				{
					Threads.Remove(thread);
				}
			} while (cnt != 0);
		}
	}

	/// <summary>
	/// Wakes one waiter in WaitForAll; a pulse with no waiter is lost, but the next scan sees the
	/// task completed.
	/// </summary>
	private void HandleFinish(Task task)
	{
		try
		{
			lock (Threads)
			{
				Monitor.Pulse(Threads);
			}
		}
		catch (Exception ex)
		{
			Logger.Error(ex.Message, ex);
		}
	}
}
