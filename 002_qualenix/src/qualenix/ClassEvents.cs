/*
 * Exposes a class's event and view settings as flat string properties for a property grid, with
 * each property reading and writing one slot on the owning class. Client-side object events go to
 * Class.ClientClassEvents, and timer and server-side events go to Class.ServerClassEvents. View,
 * create-view and call/editor names are stored directly on the class. None of the properties hold
 * state of their own, so any edit made here lands immediately on the class passed to the
 * constructor. A null Class never throws: getters return null for the event properties and
 * string.Empty for the view and call properties, and setters drop the value.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using qualenix.Attributes;

namespace qualenix
{
    /// <summary>
    /// Св-ва звятые из параметров класса
    /// </summary>
    public sealed class ClassEvents : PropertyItem
    {
        /// <summary>
        /// Cписок классовых событий, из параметров класса
        /// </summary>
        /// <param name="cls">Класс-владелец списка классовых свойств</param>
        public ClassEvents(Class cls)
        {
            // Stores the owning class as ContextItem; every property below goes through Class, and
            // the null checks there cover the case where no owner is available.
            ContextItem = cls;
        }

        /// <summary>
        /// Метод вызываемый при создании объекта. Выполняется на клиенте
        /// </summary>
        [Browsable(true)]
        [Category("События на клиенте")]
        [Description("Укажите метод, который будет вызываться при создании нового объекта в классе")]
        [DisplayName("При создании объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [RunContext(ItemType.Object)]
        [MethodType(MethodType.ObjectEvent)]
        public string OnLocalCreateObject
        {
            get
            {
                // A missing owner yields null rather than an exception, so the grid can still
                // render the item with empty event fields.
                if (Class == null)
                    return null;
                return Class.ClientClassEvents.OnCreateObject;
            }
            set
            {
                // With no owner the assigned value is silently discarded; nothing is cached
                // locally to be applied later.
                if (Class != null)
                    Class.ClientClassEvents.OnCreateObject = value;
            }
        }

        /// <summary>
        /// Метод вызываемый перед  удалении объекта. Выполняется на клиенте
        /// </summary>
        [Browsable(true)]
        [Category("События на клиенте")]
        [Description("Укажите метод, который будет вызываться перед удалении объекта из класса")]
        [DisplayName("Перед удалении объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [RunContext(ItemType.Object)]
        [MethodType(MethodType.ObjectEvent)]
        public string BeforeLocalDeleteObject
        {
            get
            {
                if (Class == null)
                    return null;
                // The client "before delete" handler is kept in BeforeObjectDelete, separate from
                // OnDelete and AfterObjectDelete, so the three delete stages can each name a
                // different method.
                return Class.ClientClassEvents.BeforeObjectDelete;
            }
            set
            {
                if (Class != null)
                    Class.ClientClassEvents.BeforeObjectDelete = value;
            }
        }

        /// <summary>
        /// Метод вызываемый при удалении объекта. Выполняется на клиенте
        /// </summary>
        [Browsable(true)]
        [Category("События на клиенте")]
        [Description("Укажите метод, который будет вызываться при удалении объекта из класса")]
        [DisplayName("При удалении объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [RunContext(ItemType.Object)]
        [MethodType(MethodType.ObjectEvent)]
        public string OnLocalDeleteObject
        {
            get
            {
                if (Class == null)
                    return null;
                // Maps to OnDelete of the client events, which is the middle stage between
                // BeforeObjectDelete and AfterObjectDelete.
                return Class.ClientClassEvents.OnDelete;
            }
            set
            {
                if (Class != null)
                    Class.ClientClassEvents.OnDelete = value;
            }
        }

        /// <summary>
        /// Метод вызываемый после  удалении объекта. Выполняется на клиенте
        /// </summary>
        [Browsable(true)]
        [Category("События на клиенте")]
        [Description("Укажите метод, который будет вызываться после удалении объекта из класса")]
        [DisplayName("После удалении объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [RunContext(ItemType.Object)]
        [MethodType(MethodType.ObjectEvent)]
        public string AfterLocalDeleteObject
        {
            get
            {
                if (Class == null)
                    return null;
                // Reads AfterObjectDelete; the property name and the stored slot name differ, so a
                // rename must keep this mapping intact.
                return Class.ClientClassEvents.AfterObjectDelete;
            }
            set
            {
                if (Class != null)
                    Class.ClientClassEvents.AfterObjectDelete = value;
            }
        }

        /// <summary>
        /// Метод вызываемый при Изменении объекта. Выполняется на клиенте
        /// </summary>
        [Browsable(true)]
        [Category("События на клиенте")]
        [Description("Укажите метод, который будет вызываться при изменении объекта в классе")]
        [DisplayName("При изменении объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [RunContext(ItemType.Object)]
        [MethodType(MethodType.ObjectEvent)]
        public string OnLocalChangeObject
        {
            get
            {
                if (Class == null)
                    return null;
                // Change handler slot on the client events; the property is exposed under a
                // different name than the stored OnChange.
                return Class.ClientClassEvents.OnChange;
            }
            set
            {
                if (Class != null)
                    Class.ClientClassEvents.OnChange = value;
            }
        }

        /// <summary>
        /// Метод вызываемый при установлении ссылки на объект. Выполняется на клиенте
        /// </summary>
        [Browsable(true)]
        [Category("События на клиенте")]
        [Description("Укажите метод, который будет вызываться при установлении ссылки на объект")]
        [DisplayName("При ссылке на объект")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [RunContext(ItemType.Object)]
        [MethodType(MethodType.ObjectEvent)]
        public string OnLocalLinkObject
        {
            get
            {
                if (Class == null)
                    return null;
                // Link handler for the class's objects, stored in OnLink of the client events; it
                // is distinct from the per-field OnLink exposed by the field event properties.
                return Class.ClientClassEvents.OnLink;
            }
            set
            {
                if (Class != null)
                    Class.ClientClassEvents.OnLink = value;
            }
        }

        /// <summary>
        /// Метод вызываемый после сохранения объекта. Выполняется на клиенте
        /// </summary>
        [Category("События на клиенте")]
        [Description("Укажите метод, который будет вызываться при сохранении объекта в классе")]
        [DisplayName("После сохранения объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [RunContext(ItemType.Object)]
        [MethodType(MethodType.ObjectEvent)]
        public string AfterLocalSaveObject
        {
            get
            {
                if (Class == null)
                    return null;
                // "After save" on the client reads and writes the slot named OnSave, not a slot
                // with "After" in its name, so both accessors must stay pointed at OnSave.
                return Class.ClientClassEvents.OnSave;
            }
            set
            {
                if (Class != null)
                    Class.ClientClassEvents.OnSave = value;
            }
        }

        /// <summary>
        /// Метод вызываемый перед сохранения объекта. Выполняется на клиенте
        /// </summary>
        [Category("События на клиенте")]
        [Description("Укажите метод, который будет вызываться при сохранении объекта в классе")]
        [DisplayName("Перед сохранением объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [RunContext(ItemType.Object)]
        [MethodType(MethodType.ObjectEvent)]
        public string BeforeLocalSaveObject
        {
            get
            {
                if (Class == null)
                    return null;
                // No Browsable attribute here or on the server-side properties below, but a
                // property grid treats a missing BrowsableAttribute as visible, so these still
                // appear.
                return Class.ClientClassEvents.BeforeObjectSave;
            }
            set
            {
                if (Class != null)
                    Class.ClientClassEvents.BeforeObjectSave = value;
            }
        }

        /// <summary>
        /// Метод вызываемый по таймеру. Выполняется на сервере
        /// </summary>
        [Browsable(true)]
        [Category("События по таймеру")]
        [Description("Укажите метод, который будет вызываться по таймеру")]
        [DisplayName("По расписанию")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        public string OnServerTimer
        {
            get
            {
                if (Class == null)
                    return null;
                // From here on the properties target ServerClassEvents instead of
                // ClientClassEvents, so the same null rules apply to a different event set.
                return Class.ServerClassEvents.OnTimer;
            }
            set
            {
                if (Class != null)
                    Class.ServerClassEvents.OnTimer = value;
            }
        }

        /// <summary>
        /// Расписание вызова события. Выполняется на сервере
        /// </summary>
        [Browsable(true)]
        [Category("События по таймеру")]
        [Description("Заполните расписание вызова событий. Если расписание не заполнено, событие будет выполняться каждую минуту")]
        [DisplayName("Расписание")]
        public PlanOnTimer[] OnServerTimerSet
        {
            get
            {
                if (Class == null)
                    return null;
                // Returns the schedule array held by the server events as is; the setter replaces
                // the whole array rather than editing entries.
                return Class.ServerClassEvents.OnTimerSet;
            }
            set
            {
                if (Class != null)
                    Class.ServerClassEvents.OnTimerSet = value;
            }
        }

        /// <summary>
        /// Событие перед удалением объекта. Выполняется на сервере
        /// </summary>
        [Category("События на сервере")]
        [Description("Укажите метод, который будет вызываться перед удалением объекта из класса")]
        [DisplayName("Перед удалением объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [RunContext(ItemType.Object)]
        [MethodType(MethodType.ObjectEvent)]
        public string OnServerBeforeDeleteObject
        {
            get
            {
                if (Class == null)
                    return null;
                // Server-side delete events are split into OnBeforeDelete and OnAfterDelete only,
                // with no middle stage like the client's OnDelete.
                return Class.ServerClassEvents.OnBeforeDelete;
            }
            set
            {
                if (Class != null)
                    Class.ServerClassEvents.OnBeforeDelete = value;
            }
        }

        /// <summary>
        /// Событие после удаления объекта. Выполняется на сервере
        /// </summary>
        [Category("События на сервере")]
        [Description("Укажите метод, который будет вызываться после удаления объекта из класса")]
        [DisplayName("После удаления объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [RunContext(ItemType.Object)]
        [MethodType(MethodType.ObjectEvent)]
        public string OnServerAfterDeleteObject
        {
            get
            {
                if (Class == null)
                    return null;
                return Class.ServerClassEvents.OnAfterDelete;
            }
            set
            {
                if (Class != null)
                    Class.ServerClassEvents.OnAfterDelete = value;
            }
        }

        /// <summary>
        /// Событие перед созданием объекта. Выполняется на сервере
        /// </summary>
        [Category("События на сервере")]
        [Description("Укажите метод, который будет вызываться перед созданием объекта из класса")]
        [DisplayName("Перед созданием объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [RunContext(ItemType.Object)]
        [MethodType(MethodType.ObjectEvent)]
        public string OnServerBeforeCreateObject
        {
            get
            {
                if (Class == null)
                    return null;
                // Creation hooks on the server come as a before/after pair, unlike the single
                // OnLocalCreateObject on the client.
                return Class.ServerClassEvents.OnBeforeCreate;
            }
            set
            {
                if (Class != null)
                    Class.ServerClassEvents.OnBeforeCreate = value;
            }
        }

        /// <summary>
        /// Событие после создания объекта. Выполняется на сервере
        /// </summary>
        [Category("События на сервере")]
        [Description("Укажите метод, который будет вызываться после создания объекта из класса")]
        [DisplayName("После создания объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [RunContext(ItemType.Object)]
        [MethodType(MethodType.ObjectEvent)]
        public string OnServerAfterCreateObject
        {
            get
            {
                if (Class == null)
                    return null;
                return Class.ServerClassEvents.OnAfterCreate;
            }
            set
            {
                if (Class != null)
                    Class.ServerClassEvents.OnAfterCreate = value;
            }
        }

        /// <summary>
        /// Событие перед сохранением объекта. Выполняется на сервере
        /// </summary>
        [Category("События на сервере")]
        [Description("Укажите метод, который будет вызываться перед сохранением объекта из класса")]
        [DisplayName("Перед сохранением объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [RunContext(ItemType.Object)]
        [MethodType(MethodType.ObjectEvent)]
        public string OnServerBeforeSaveObject
        {
            get
            {
                if (Class == null)
                    return null;
                // Server save hooks mirror the client pair but live in OnBeforeSave and
                // OnAfterSave on ServerClassEvents.
                return Class.ServerClassEvents.OnBeforeSave;
            }
            set
            {
                if (Class != null)
                    Class.ServerClassEvents.OnBeforeSave = value;
            }
        }

        /// <summary>
        /// Событие после сохранения объекта. Выполняется на сервере
        /// </summary>
        [Category("События на сервере")]
        [Description("Укажите метод, который будет вызываться после сохранения объекта из класса")]
        [DisplayName("После сохранения объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [RunContext(ItemType.Object)]
        [MethodType(MethodType.ObjectEvent)]
        public string OnServerAfterSaveObject
        {
            get
            {
                if (Class == null)
                    return null;
                return Class.ServerClassEvents.OnAfterSave;
            }
            set
            {
                if (Class != null)
                    Class.ServerClassEvents.OnAfterSave = value;
            }
        }

        /// <summary>
        /// Событие при инициализации класса. Выполняется на сервере
        /// </summary>
        [Category("События на сервере")]
        [Description("Укажите метод, который будет вызываться при инициализации класса")]
        [DisplayName("После инициализации класса")]
        [RunContext(ItemType.Class)]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ClassEvent)]
        public string OnServerClassInitialize
        {
            get
            {
                if (Class == null)
                    return null;
                // The only property marked with a class-level run context and
                // MethodType.ClassEvent; all other event properties here are tagged for objects.
                return Class.ServerClassEvents.OnClassInitialize;
            }
            set
            {
                if (Class != null)
                    Class.ServerClassEvents.OnClassInitialize = value;
            }
        }

        /// <summary>
        /// Событие выполняемое при просмотре объекта
        /// </summary>
        [Category("Представления")]
        [DefaultValue("ObjectView")]
        [DisplayName("При просмотре объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ViewControl)]
        [ViewContext(ItemType.Object)]
        public string ViewObject
        {
            get
            {
                // View properties return string.Empty instead of null when there is no owner,
                // unlike the event properties above.
                if (Class == null)
                    return string.Empty;
                // DefaultValue "ObjectView" lets the grid show any other stored name as changed
                // and offer a reset back to that default.
                return Class.ViewObject;
            }
            set
            {
                if (Class != null)
                    Class.ViewObject = value;
            }
        }

        /// <summary>
        /// Событие выполняемое при создании объекта
        /// </summary>
        [Category("Представления")]
        [DefaultValue("ObjectView")]
        [DisplayName("При создании объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ViewControl)]
        [ViewContext(ItemType.Object)]
        public string CreateViewObject
        {
            get
            {
                if (Class == null)
                    return string.Empty;
                // The create view is stored separately from ViewObject, so creating and viewing an
                // object can use different views.
                return Class.CreateViewObject;
            }
            set
            {
                if (Class != null)
                    Class.CreateViewObject = value;
            }
        }

        /// <summary>
        /// Событие выполняемое при просмотре класса
        /// </summary>
        [Category("Представления")]
        [DefaultValue("ClassControl")]
        [DisplayName("При открытии класса")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ViewControl)]
        [ViewContext(ItemType.Class)]
        public string ViewClass
        {
            get
            {
                if (Class == null)
                    return string.Empty;
                // Class-level view, with a default of "ClassControl" instead of the object views'
                // "ObjectView".
                return Class.ViewClass;
            }
            set
            {
                if (Class != null)
                    Class.ViewClass = value;
            }
        }

        /// <summary>
        /// Событие выполняемое при вызове объекта
        /// </summary>
        [Category("События при вызовах")]
        [DefaultValue("Open")]
        [DisplayName("При вызове объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ShowObject)]
        public string CallObject
        {
            get
            {
                if (Class == null)
                    return string.Empty;
                // The call and editor properties below all share the default "Open" and the
                // ShowObject method type.
                return Class.CallObject;
            }
            set
            {
                if (Class != null)
                    Class.CallObject = value;
            }
        }

        /// <summary>
        /// Событие выполняемое при редактировании объекта
        /// </summary>
        [Category("События при вызовах")]
        [DefaultValue("Open")]
        [DisplayName("При редактировании объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ShowObject)]
        public string ObjectEditor
        {
            get
            {
                if (Class == null)
                    return string.Empty;
                // The editor used when an existing object is edited; it is independent of
                // CallObject even though both default to "Open".
                return Class.ObjectEditor;
            }
            set
            {
                if (Class != null)
                    Class.ObjectEditor = value;
            }
        }

        /// <summary>
        /// Событие выполняемое при создании объекта
        /// </summary>
        [Category("События при вызовах")]
        [DefaultValue("Open")]
        [DisplayName("При создании объекта")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ShowObject)]
        public string CreateObjectEditor
        {
            get
            {
                if (Class == null)
                    return string.Empty;
                // The editor for a newly created object, stored apart from ObjectEditor so
                // creation can open a different editor.
                return Class.CreateObjectEditor;
            }
            set
            {
                if (Class != null)
                    Class.CreateObjectEditor = value;
            }
        }
    }
}
