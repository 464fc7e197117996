using QUALENIXItem = talriZa.QUALENIXItem;

namespace qualenix
{
    /// <summary>
    /// Назначение пользователей элементу структуры (домену, рабочему месту): слева доступные
    /// пользователи, справа назначенные; AddItemsList и RemoveItemsList - что перенесено.
    /// </summary>
    public class AssignUserControl : DoubleListControl
    {
        public AssignUserControl(StructureItem item)
            : base(item.GetUsers(QUALENIXItem.UsersTypes.Available), item.GetUsers(QUALENIXItem.UsersTypes.Assigned), item)
        {
            Text = "Пользователи: " + item.DisplayLabel;
        }
    }
}
