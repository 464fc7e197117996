/*
 * Presents a field's event hooks as string properties for a property grid. Each property reads and
 * writes the matching member of Field directly. There is no null check, so Field must be set,
 * which the constructor does, before any property is used.
 */
using System.ComponentModel;
using System.Drawing.Design;
using qualenix.Attributes;

namespace qualenix
{
    /// <summary>
    /// Св-ва звятые из параметров поля
    /// </summary>
    public sealed class FieldEvents : FieldPart
    {
        /// <summary>
        /// Событие выполняемое при ссылке на объект, содержащий поле
        /// </summary>
        [Browsable(true)]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [Description("Укажите метод, который будет вызываться при установлении ссылки на объект")]
        [DisplayName("При установке ссылки на объект")]
        [RunContext(ItemType.Field)]
        [MethodType(MethodType.FieldEvent)]
        public string OnLink
        {
            get
            {
                // Forwards straight to Field; unlike ClassEvents there is no null guard, so a null
                // Field throws NullReferenceException.
                return Field.OnLink;
            }
            set
            {
                Field.OnLink = value;
            }
        }

        /// <summary>
        /// Событие выполняемое перед изменением значения поля
        /// </summary>
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [Description("Укажите метод, который будет вызываться перед изменением значения поля")]
        [DisplayName("Перед изменением значения")]
        [RunContext(ItemType.Field)]
        [MethodType(MethodType.FieldEvent)]
        public string BeforeChangeValue
        {
            get
            {
                // The before and after change hooks are separate slots on Field and can name
                // different methods.
                return Field.BeforeChangeValue;
            }
            set
            {
                Field.BeforeChangeValue = value;
            }
        }

        /// <summary>
        /// Событие выполняемое после изменение значения поля
        /// </summary>
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [Description("Укажите метод, который будет вызываться после изменения значения поля")]
        [DisplayName("После изменения значения")]
        [RunContext(ItemType.Field)]
        [MethodType(MethodType.FieldEvent)]
        public string AfterChangeValue
        {
            get
            {
                return Field.AfterChangeValue;
            }
            set
            {
                Field.AfterChangeValue = value;
            }
        }

        /// <summary>
        /// Событие выполняемое при сохранении объекта которому принадлежит поле
        /// </summary>
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [Description("Укажите метод, который будет вызываться при сохранении объекта которому принадлежит данное поле")]
        [DisplayName("При сохранении объекта")]
        [RunContext(ItemType.Field)]
        [MethodType(MethodType.FieldEvent)]
        public string BeforeObjectSave
        {
            get
            {
                // Although the label says "on save", the value is stored in
                // Field.BeforeObjectSave.
                return Field.BeforeObjectSave;
            }
            set
            {
                Field.BeforeObjectSave = value;
            }
        }

        /// <summary>
        /// Конструктор класса событий поля
        /// </summary>
        /// <param name="fld">Класс-владелец свойств</param>
        public FieldEvents(Field fld)
        {
            // Binding the field here is what makes every property above usable.
            Field = fld;
        }
    }
}
