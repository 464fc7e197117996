/*
 * Abstract base for testers that run DoWork on a BackgroundWorker and report completion through
 * OnEndWork. The event carries any error, a cancelled flag, the result and the elapsed time.
 * Subclasses supply DoWork, start bw themselves and call StartTimeCounting so that Time measures
 * from that start.
 */
using System;
using System.ComponentModel;

namespace qualenix {
	internal abstract class XQTesterBase : IDisposable {
		#region Private/Protected members
		protected BackgroundWorker bw;
		protected DateTime start;
		protected abstract void DoWork(object sender, DoWorkEventArgs e);
		#endregion Private/Protected members

		#region Event EndWork
		public event EventHandler<XQTesting.EndWorkEventArgs> OnEndWork;
		#endregion Event EndWork

		#region Property
		/// <summary>
		/// Until StartTimeCounting runs, start is the default DateTime, giving a huge span.
		/// </summary>
		protected TimeSpan Time { get { return DateTime.Now - start; } }
		public bool IsBusy { get { return bw.IsBusy; } }
		#endregion Property

		#region Methods
		public XQTesterBase() {
			bw = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
			bw.DoWork += new DoWorkEventHandler(DoWork);
			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
		}
		#region IDisposable members
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			// The finalizer path does nothing; the worker is released only by an explicit Dispose.
			if(!disposing) return;

			if(bw != null) {
				bw.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(RunWorkerCompleted);
				bw.DoWork -= new DoWorkEventHandler(DoWork);
				bw.Dispose();
				bw = null;
			}
		}
		~XQTesterBase() {
			Dispose(false);
		}
		#endregion IDisposable members

		protected void StartTimeCounting() {
			start = DateTime.Now;
		}

		/// <summary>
		/// Raises OnEndWork at once as cancelled, without waiting for the worker.
		/// RunWorkerCompleted raises it again when the worker stops.
		/// </summary>
		public virtual void CancelAsync() {
			bw.CancelAsync();
			RaiseEndWork(new XQTesting.EndWorkEventArgs(null, true, null, Time));
		}
		#region RaiseEvent methods
		protected virtual void RaiseEndWork(XQTesting.EndWorkEventArgs e) {
			if(OnEndWork != null) OnEndWork(this, e);
		}

		#endregion RaiseEvent methods

		#region BackgroundWorker Event Handlers
		protected virtual void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			// Result is read only when not cancelled, since reading it after a cancelled run
			// throws InvalidOperationException.
			RaiseEndWork(new XQTesting.EndWorkEventArgs(e.Error, e.Cancelled, e.Cancelled ? null : e.Result, Time));
		}
		#endregion BackgroundWorker Event Handlers
		#endregion Methods
	}
}
