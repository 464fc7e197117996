/*
 * Holds what a method's state is presented as: enabled, visible, name, description, icon and extra
 * MethodDescription entries. Context.State creates one on demand.
 */
using System.Collections.Generic;

namespace qualenix
{
    public class MethodState
    {
        private List<MethodDescription> _extention;
        public List<MethodDescription> Extention
        {
            // The list is created on first read, so Extention is never null unless set to null.
            get { return _extention ?? (_extention = new List<MethodDescription>()); }
            set { _extention = value; }
        }

        public ViewModes Source { get; set; }
        public bool Enabled = true;
        public bool Visible = true;
        public string DisplayName = "";
        public string Description = "";
        public int IconIndex = -1;

        public MethodState()
        {
        }
    }
}
