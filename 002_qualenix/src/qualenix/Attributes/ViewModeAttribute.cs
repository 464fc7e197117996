/*
 * Attribute holding a ViewModes flags value, so several display places can be given at once.
 */
using System;

namespace qualenix.Attributes
{
    public class ViewModeAttribute : Attribute
    {
        private readonly ViewModes _val;
        public ViewModes ViewMode { get { return _val; } }

        public ViewModeAttribute(ViewModes value) { _val = value; }
    }
}
