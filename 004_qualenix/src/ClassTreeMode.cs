using System.Windows.Forms;

using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

using ixreTra;

namespace qualenix
{
    /// <summary>
    /// Режим построения дерева
    /// </summary>
    public enum ClassTreeMode
    {
        /// <summary>Отображает обычное хранилище, все узлы раскрываются</summary>
        Navigate,
        /// <summary>Не отображает глобали и поля ссылочного типа,
        /// все остальные узлы находятся в раскрытом виде</summary>
        OnlyFields,
        /// <summary>Служебный режим отображает только выбранный объект и его дочерние объекты</summary>
        Selection,
        /// <summary>Функционирует как дерево объектов только для чтения с возможностью передачи параметра.
        /// Узлы автоматически не раскрываются.</summary>
        AddIn,
        /// <summary>Используется для построения дерева объектов метаданных конфигурации всех баз</summary>
        ClassConfig,
        /// <summary>Используется для построения дерева наследования объектов</summary>
        Inherit,
        /// <summary>Флаг к любому режиму: корневой элемент показывается в дереве</summary>
        UseRoot = 0x100
    }
}
