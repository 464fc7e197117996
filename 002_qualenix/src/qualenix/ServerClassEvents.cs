/*
 * Exposes a class's server-side and timer event handler names as property-grid strings, stored as
 * attributes of an EVENTS element. It reuses EventPropertyItem's lazy lookup and creation of that
 * element. Each handler property reads and writes one attribute by name. The timer schedule is
 * kept in a single attribute as a '|'-separated list, which is converted to and from PlanOnTimer
 * objects. Most server handlers carry MethodType and RunContext attributes, and ToString lists the
 * handlers that have a value.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using qualenix.Attributes;
using System.Reflection;

namespace qualenix
{
    /// <summary>
    /// Server-side handler set stored in the EVENTS element; unlike the client set, no value is
    /// cached, so each get reads the attribute.
    /// </summary>
    public sealed class ServerClassEvents : EventPropertyItem
    {
        /// <summary>
        /// Root and ForceRoot use this name to find or create the element that holds all the
        /// attributes below.
        /// </summary>
        protected override string ElementName
        {
            get
            {
                return "EVENTS";
            }
        }

        /// <summary>
        /// OnTimer and OnTimerSet have no MethodType or RunContext attribute, unlike the server
        /// handlers further down.
        /// </summary>
        [Browsable(true)]
        [Category("События по таймеру")]
        [Description("Укажите метод, который будет вызываться по таймеру")]
        [DisplayName("По расписанию")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        public string OnTimer
        {
            get { return GetAttrValue("OnTimer"); }
            set { SetAttrValue("OnTimer", value); }
        }

        [Browsable(true)]
        [Category("События по таймеру")]
        [DisplayName("Расписание")]
        public PlanOnTimer[] OnTimerSet
        {
            // Each get builds new PlanOnTimer objects from the stored string, so changes to the
            // returned array are not stored until it is assigned back.
            get
            {
                // Splitting "a|b" gives two entries; an empty attribute gives one empty entry, so
                // the array never has zero length.
                string[] arr = GetAttrValue("TimerSet").Split(new char[] { '|' });
                PlanOnTimer[] lst = new PlanOnTimer[arr.Length];
                int i = 0;
                foreach (string str in arr)
                    lst[i++] = new PlanOnTimer(str);
                return lst;
            }
            set
            {
                // Joins each PlanOnTimer.Value with '|' into a single attribute value; a null
                // array throws in the foreach.
                string val = string.Empty;
                foreach (PlanOnTimer v in value)
                {
                    // The separator is added only once val is non-empty, so leading empty values
                    // leave no trace: values "", "x" store "x", and a later get returns one entry,
                    // not two.
                    if (!string.IsNullOrEmpty(val)) val += "|";
                    val += v.Value;
                }
                SetAttrValue("TimerSet", val);
            }
        }

        /// <summary>
        /// The grid has no Browsable attribute on the server handlers, so its default applies to
        /// them; MethodType.ObjectEvent goes with each object handler.
        /// </summary>
        [Category("События на сервере")]
        [Description("Укажите метод, который будет вызываться перед удалением объекта.\nВНИМАНИЕ!!! В списке выводятся только методы с атрибутом [MethodType(MethodType.ObjectEvent)]")]
        [DisplayName("Перед удалением объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ObjectEvent)]
        [RunContext(ItemType.Object)]
        public string OnBeforeDelete
        {
            get { return GetAttrValue("OnBeforeDelete"); }
            set { SetAttrValue("OnBeforeDelete", value); }
        }

        [Category("События на сервере")]
        [Description("Укажите метод, который будет вызываться после удаления объекта.\nВНИМАНИЕ!!! В списке выводятся только методы с атрибутом [MethodType(MethodType.ObjectEvent)]")]
        [DisplayName("После удаления объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ObjectEvent)]
        [RunContext(ItemType.Object)]
        public string OnAfterDelete
        {
            get { return GetAttrValue("OnAfterDelete"); }
            set { SetAttrValue("OnAfterDelete", value); }
        }

        [Category("События на сервере")]
        [Description("Укажите метод, который будет вызываться перед созданием объекта.\nВНИМАНИЕ!!! В списке выводятся только методы с атрибутом [MethodType(MethodType.ObjectEvent)]")]
        [DisplayName("Перед созданием объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ObjectEvent)]
        [RunContext(ItemType.Object)]
        public string OnBeforeCreate
        {
            get { return GetAttrValue("OnBeforeCreate"); }
            set { SetAttrValue("OnBeforeCreate", value); }
        }

        [Category("События на сервере")]
        [Description("Укажите метод, который будет вызываться после создания объекта.\nВНИМАНИЕ!!! В списке выводятся только методы с атрибутом [MethodType(MethodType.ObjectEvent)]")]
        [DisplayName("После создания объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ObjectEvent)]
        [RunContext(ItemType.Connection | ItemType.Developer | ItemType.Object | ItemType.Module | ItemType.Solution | ItemType.Config | ItemType.RootPart | ItemType.Organization | ItemType.DomainUser | ItemType.WorkPart | ItemType.DevPart | ItemType.SysPart | ItemType.ArcPart | ItemType.Executable)]
        public string OnAfterCreate
        {
            get { return GetAttrValue("OnAfterCreate"); }
            set { SetAttrValue("OnAfterCreate", value); }
        }

        [Category("События на сервере")]
        [Description("Укажите метод, который будет вызываться перед сохранением объекта.\nВНИМАНИЕ!!! В списке выводятся только методы с атрибутом [MethodType(MethodType.ObjectEvent)]")]
        [DisplayName("Перед сохранением объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ObjectEvent)]
        [RunContext(ItemType.Connection | ItemType.Developer | ItemType.Object | ItemType.Module | ItemType.Solution | ItemType.Config | ItemType.RootPart | ItemType.Organization | ItemType.DomainUser | ItemType.WorkPart | ItemType.DevPart | ItemType.SysPart | ItemType.ArcPart | ItemType.Executable)]
        public string OnBeforeSave
        {
            get { return GetAttrValue("OnBeforeSave"); }
            set { SetAttrValue("OnBeforeSave", value); }
        }

        [Category("События на сервере")]
        [Description("Укажите метод, который будет вызываться после сохранения объекта.\nВНИМАНИЕ!!! В списке выводятся только методы с атрибутом [MethodType(MethodType.ObjectEvent)]")]
        [DisplayName("После сохранения объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ObjectEvent)]
        [RunContext(ItemType.Connection | ItemType.Developer | ItemType.Object | ItemType.Module | ItemType.Solution | ItemType.Config | ItemType.RootPart | ItemType.Organization | ItemType.DomainUser | ItemType.WorkPart | ItemType.DevPart | ItemType.SysPart | ItemType.ArcPart | ItemType.Executable)]
        public string OnAfterSave
        {
            get { return GetAttrValue("OnAfterSave"); }
            set { SetAttrValue("OnAfterSave", value); }
        }

        /// <summary>
        /// The only property tagged MethodType.ClassEvent instead of ObjectEvent.
        /// </summary>
        [Category("События на сервере")]
        [Description("Укажите метод, который будет вызываться при инициализации класса")]
        [DisplayName("После инициализации класса")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ClassEvent)]
        [RunContext(ItemType.Connection | ItemType.Developer | ItemType.Object | ItemType.Module | ItemType.Solution | ItemType.Config | ItemType.RootPart | ItemType.Organization | ItemType.DomainUser | ItemType.WorkPart | ItemType.DevPart | ItemType.SysPart | ItemType.ArcPart | ItemType.Executable)]
        public string OnClassInitialize
        {
            get { return GetAttrValue("OnClassInitialize"); }
            set { SetAttrValue("OnClassInitialize", value); }
        }

        /// <summary>
        /// The class is passed to the base as the context item whose root holds EVENTS.
        /// </summary>
        public ServerClassEvents(Class cls): base(cls) { }

        /// <summary>
        /// Builds a ';'-joined list of the names of the eight handlers that are set; these names
        /// match the property names, and OnTimerSet is not included. Unset handlers and the final
        /// entry add empty strings, and StringJoin decides what happens to them.
        /// </summary>
        public override string ToString()
        {
            return Utils.StringJoin(new string[] {
                        !string.IsNullOrEmpty(OnTimer) ? "OnTimer" : string.Empty,
                        !string.IsNullOrEmpty(OnBeforeDelete) ? "OnBeforeDelete" : string.Empty,
                        !string.IsNullOrEmpty(OnAfterDelete) ? "OnAfterDelete" : string.Empty,
                        !string.IsNullOrEmpty(OnBeforeCreate) ? "OnBeforeCreate" : string.Empty,
                        !string.IsNullOrEmpty(OnAfterCreate) ? "OnAfterCreate" : string.Empty,
                        !string.IsNullOrEmpty(OnBeforeSave) ? "OnBeforeSave" : string.Empty,
                        !string.IsNullOrEmpty(OnAfterSave) ? "OnAfterSave" : string.Empty,
                        !string.IsNullOrEmpty(OnClassInitialize) ? "OnClassInitialize" : string.Empty,
                        string.Empty }, ";");
        }
    }
}
