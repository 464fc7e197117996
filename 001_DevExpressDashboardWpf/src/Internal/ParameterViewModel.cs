/*
 * Wraps one dashboard parameter for binding: Name and DisplayName come from the model, Value
 * starts at the model's default, and the list of selectable values is built once, on first read.
 */
namespace DevExpress.DashboardWpf.Internal {
    using System;
    using System.Collections.Generic;
    using DevExpress.DashboardCommon;
    using DevExpress.DashboardCommon.ViewModel;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.Native;

    public class ParameterViewModel : ViewModelBase {
        /// <summary>
        /// Lazy runs GetValues only on the first read of Values and caches the result, so later
        /// changes to lookup settings are not picked up.
        /// </summary>
        readonly Lazy<IEnumerable<ParameterValueViewModel>> values;

        ParametersViewModel MainModel { get; set; }

        public ParameterViewModel(ParametersViewModel parametersViewModel, DashboardParameterViewModel model) {
            MainModel = parametersViewModel;
            Model = model;
            Value = model.DefaultValue;
            this.values = new Lazy<IEnumerable<ParameterValueViewModel>>(() => GetValues());
        }

        public string Name { get { return Model.Name; } }

        /// <summary>
        /// A null Description falls back to Name, but an empty one is kept.
        /// </summary>
        public string DisplayName { get { return Model.Description ?? Name; } }

        public DashboardParameterViewModel Model { get; set; }

        public virtual object Value { get; set; }

        public IEnumerable<ParameterValueViewModel> Values { get { return values.Value; } }

        IEnumerable<ParameterValueViewModel> GetValues() {
            // Dynamic-list lookup settings load values through the parent model; any other
            // settings type, or none, falls back to the model's own Values.
            return (MainModel.GetLookUpSetting(Name) as DynamicListLookUpSettings)
                .Return(x => MainModel.LoadValues(x), () => Model.Values);
        }
    }
}
