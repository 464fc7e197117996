// Stand-in for the outside MVVM library (DevExpress.Mvvm), written from the calls that
// 001_DevExpressDashboardWpf makes: bindable objects, view models with services and a parent, and
// the null-safe With/Return/Do helpers. It needs no WPF.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace DevExpress.Mvvm {
	public abstract class BindableBase : INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;
		protected void RaisePropertyChanged(string propertyName) {
			PropertyChangedEventHandler handler = PropertyChanged;
			if(handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
	public interface ISupportParentViewModel {
		object ParentViewModel { get; set; }
	}
	/// <summary>
	/// What a view sees of a view model's services: it registers the services the view model asks for.
	/// </summary>
	public interface IServiceContainer {
		void RegisterService(object service, bool yieldToParent = false);
	}
	public interface ISupportServices {
		IServiceContainer ServiceContainer { get; }
	}
	/// <summary>
	/// Services registered here; a service not found is looked for in the parent's container.
	/// </summary>
	public class ServiceContainer : IServiceContainer {
		readonly List<object> services = new List<object>();
		readonly ISupportParentViewModel owner;
		public ServiceContainer(ISupportParentViewModel owner) {
			this.owner = owner;
		}
		public void RegisterService(object service, bool yieldToParent) {
			services.Add(service);
		}
		public T GetService<T>() where T : class {
			T service = services.OfType<T>().FirstOrDefault();
			ViewModelBase parent = owner.ParentViewModel as ViewModelBase;
			return service ?? (parent != null ? parent.ServiceContainer.GetService<T>() : null);
		}
	}
	public abstract class ViewModelBase : BindableBase, ISupportParentViewModel, ISupportServices {
		ServiceContainer serviceContainer;
		protected internal ServiceContainer ServiceContainer { get { return serviceContainer ?? (serviceContainer = new ServiceContainer(this)); } }
		IServiceContainer ISupportServices.ServiceContainer { get { return ServiceContainer; } }
		object ISupportParentViewModel.ParentViewModel { get; set; }
		protected T GetService<T>() where T : class {
			return ServiceContainer.GetService<T>();
		}
	}
	public static class ViewModelSource {
		public static T Create<T>() where T : new() {
			return new T();
		}
		public static T Create<T>(Func<T> constructor) {
			return constructor();
		}
	}
}
namespace DevExpress.Mvvm.POCO {
	public static class POCOViewModelExtensions {
		public static void SetParentViewModel(this object viewModel, object parentViewModel) {
			((ISupportParentViewModel)viewModel).ParentViewModel = parentViewModel;
		}
		public static T GetParentViewModel<T>(this object viewModel) where T : class {
			return ((ISupportParentViewModel)viewModel).ParentViewModel as T;
		}
	}
}
namespace DevExpress.Mvvm.Native {
	public static class MayBe {
		public static TR With<TI, TR>(this TI input, Func<TI, TR> evaluator) where TI : class where TR : class {
			return input == null ? null : evaluator(input);
		}
		public static TR Return<TI, TR>(this TI input, Func<TI, TR> evaluator, Func<TR> failureValue) where TI : class {
			return input == null ? failureValue() : evaluator(input);
		}
		public static TI Do<TI>(this TI input, Action<TI> action) where TI : class {
			if(input != null)
				action(input);
			return input;
		}
	}
}
namespace DevExpress.Mvvm.DataAnnotations {
	[AttributeUsage(AttributeTargets.Property)]
	public class DependsOnPropertiesAttribute : Attribute {
		public DependsOnPropertiesAttribute(params string[] properties) {
			Properties = properties;
		}
		public string[] Properties { get; private set; }
	}
	[AttributeUsage(AttributeTargets.Property)]
	public class PropertyGridEditorAttribute : Attribute {
		public string TemplateKey { get; set; }
	}
}
namespace DevExpress.Mvvm.UI {
	public abstract class ViewServiceBase {
	}
	/// <summary>
	/// Runs actions on the dispatcher of the thread that made it.
	/// </summary>
	public class DispatcherService : ViewServiceBase {
		readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
		public DispatcherOperation BeginInvoke(Action action) {
			return dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
		}
	}
}
