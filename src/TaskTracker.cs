/*
 * Tracks background tasks so a caller can block until all of them have finished. StartTask starts
 * each action on the task factory and adds a continuation that pulses the list's monitor when the
 * task ends. WaitForAll holds the same lock, drops finished tasks and waits for a pulse whenever
 * it meets an unfinished one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TorbeRo.Base.StreamImpl;

internal class TaskTracker
{
	private List<Task> tasks = new List<Task>();

	public TaskTracker()
	{
	}

	public void StartTask(Action action, ICancelable flag)
	{
		Task task;
		// The task is started and added while the lock is held, so WaitForAll never sees the list
		// half-updated.
		lock (tasks)
		{
			task = Task.Factory.StartNew(action);
			task.ContinueWith(HandleFinish);
			tasks.Add(task);
		}
	}

	public void WaitForAll()
	{
		int unfinished;
		lock (tasks)
		{
			do
			{
				unfinished = 0;
				List<Task> remove = new List<Task>();
				foreach (Task task in tasks)
				{
					if (task.IsCompleted)
					{
						remove.Add(task);
					}
					else
					{
						unfinished++;
						// Monitor.Wait releases the lock, so HandleFinish can take it and pulse,
						// and WaitForAll takes it back before the list is scanned again.
						Monitor.Wait(tasks);
						break;
					}
				}
				foreach (Task task in remove)
				{
					tasks.Remove(task);
				}
			} while (unfinished != 0);
		}
	}

	private void HandleFinish(Task task)
	{
		try
		{
			lock (tasks)
			{
				Monitor.Pulse(tasks);
			}
		}
		catch (Exception ex)
		{
			Logger.Error(ex.Message, ex);
		}
	}
}
