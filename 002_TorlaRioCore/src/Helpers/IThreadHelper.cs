using System;

namespace TorlaRio.Core.Helpers
{
	/// <summary>
	/// Provides a thread helper.
	/// </summary>
	public interface IThreadHelper
	{
		/// <summary>
		/// Starts the work on a background thread.
		/// </summary>
		void Run();
		/// <summary>
		/// Occurs when evaluation is finished
		/// </summary>
		event EventHandler Completed;

	}
}
