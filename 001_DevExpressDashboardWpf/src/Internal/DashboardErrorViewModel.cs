/*
 * Holds an error flag and message for binding; setting ErrorMessage stores the value and then
 * raises Changed for any subscribers.
 */
using DevExpress.Mvvm;
using System;

namespace DevExpress.DashboardWpf.Internal {
	public class DashboardErrorViewModel : ViewModelBase {
		string errorMessage;
		public virtual bool HasErrors { get; set; }
		public virtual string ErrorMessage {
			get {
				return errorMessage;
			}
			set {
				errorMessage = value;
				if (Changed != null)
					Changed(this, System.EventArgs.Empty);
			}
		}
		public event EventHandler Changed;
		public DashboardErrorViewModel() {
		}
	}
}
