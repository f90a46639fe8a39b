/*
 * Event data for a pending GUI mode change that lets handlers attach Task<bool> vetoes. The raiser
 * awaits ShouldCancelAsync, which returns true at the first awaited task that yields true.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eltador
{
	public class GuiModeChangingEventArgs : GuiModeChangedEventArgs
	{
		/// <summary>
		/// Created on the first AddShouldCancelTask, so null means no veto was added and the change
		/// goes ahead.
		/// </summary>
		private List<Task<bool>> _tasks;

		public GuiModeChangingEventArgs(GuiMode oldMode, GuiMode newMode)
			: base(oldMode, newMode)
		{
		}

		public void AddShouldCancelTask(Task<bool> task)
		{
			if (_tasks == null)
			{
				_tasks = new List<Task<bool>>();
			}
			_tasks.Add(task);
		}

		public async Task<bool> ShouldCancelAsync()
		{
			if (_tasks != null)
			{
				// Tasks are awaited in insertion order, so a true result is seen only after every
				// earlier task has completed.
				foreach (Task<bool> task in _tasks)
				{
					if (await task)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
