using System;
using System.ComponentModel;

namespace TorlaRio.Core.Helpers
{
	/// <summary>
	/// Provides threaded running for FSPro.
	/// </summary>
	/// <typeparam name="TArgs">Parameters.</typeparam>
	/// <typeparam name="TResult">Result.</typeparam>
	public class ThreadHelper<TArgs, TResult> : IThreadHelper
	{

		/// <summary>
		/// Function to be evaluated
		/// </summary>
		private Func<TArgs, TResult> Work;
		private BackgroundWorker Worker;
		private TArgs Args;
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ThreadHelper&lt;TArgs, TResult&gt;"/>
		/// should call the call back once finished.
		/// </summary>
		/// <value><c>true</c> if cancel callback; otherwise, <c>false</c>.</value>
		public bool CancelCallback { get; set; }

		/// <summary>
		/// Occurs when completed.
		/// </summary>
		public event EventHandler Completed;
		/// <summary>
		/// Gets the result.
		/// </summary>
		/// <value>The result.</value>
		public TResult Result { get; private set; }
		/// <summary>
		/// Initializes a new instance of the <see cref="ThreadHelper&lt;TArgs, TResult&gt;"/> class.
		/// </summary>
		/// <param name="work">Work.</param>
		/// <param name="args">Arguments.</param>
		public ThreadHelper(Func<TArgs, TResult> work, TArgs args)
		{
			this.Work = work;
			this.Args = args;
			this.Worker = new BackgroundWorker();
			this.Worker.DoWork += this.Worker_DoWork;
			this.Worker.RunWorkerCompleted += this.Worker_RunWorkerCompleted;
		}

		/// <summary>
		/// Starts evaluating the expression.
		/// </summary>
		public void Run()
		{
			// RunWorkerAsync throws when called while a run is still in progress.
			this.Worker.RunWorkerAsync(this.Args);
		}

		/// <summary>
		///  Handles the RunWorkerCompleted event of the Worker control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
		private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// An exception thrown by Work arrives here in e.Error and is not passed on, so Result
			// keeps its earlier value.
			if (Completed != null)
				Completed(this, EventArgs.Empty);
		}

		/// <summary>
		/// Handles the DoWork event of the Worker control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="DoWorkEventArgs"/> instance containing the event data.</param>
		private void Worker_DoWork(object sender, DoWorkEventArgs e)
		{

			this.Result = this.Work((TArgs)e.Argument);
			// Throws a NullReferenceException when no handler is attached.
			this.Completed(this, EventArgs.Empty);
		}
	}
}
