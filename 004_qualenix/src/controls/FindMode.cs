using System.Windows.Forms;

namespace qualenix.controls
{
    /// <summary>
    /// How far FindInBaseControl widens its search. None never widens. Full widens up to the
    /// connection. Parents widens only through bases on the same host. Local and Supports widen
    /// through the bases like Parents, without the host limit.
    /// </summary>
    public enum FindMode { None, Local, Parents, Supports, Full }
}
