// <summary>Аргументы завершения выполнения.</summary>
using System;
using System.ComponentModel;

namespace qualenix.XQTesting {
	/// <summary>
	/// Аргументы завершения выполнения.
	/// </summary>
	public class EndWorkEventArgs : AsyncCompletedEventArgs {
		/// <summary>
		/// Elapsed run time, reported together with the standard completion state.
		/// </summary>
		private TimeSpan time;

		/// <summary>
		/// Время выполнения.
		/// </summary>
		public TimeSpan Time {
			get {
				return this.time;
			}
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="error">Error.</param>
		/// <param name="cancelled">Cancelled.</param>
		/// <param name="userState">User state.</param>
		/// <param name="time">Time.</param>
		public EndWorkEventArgs( Exception error, bool cancelled, object userState, TimeSpan time )
			: base( error, cancelled, userState ) {
			// Error, cancelled and userState are kept by AsyncCompletedEventArgs; only the
			// duration is stored here.
			this.time = time;
		}
	}
}
