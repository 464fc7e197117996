using System.Windows.Forms;

namespace qualenix.controls
{
    /// <summary>
    /// Local is the default value 0; the members are implicitly numbered in the order listed.
    /// </summary>
    internal enum FindMode { Local, Parents, Supports, Full }
}
