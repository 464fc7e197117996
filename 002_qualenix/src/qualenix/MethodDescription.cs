/*
 * Describes a call to a method on a CoreInit object with bound arguments, plus the caption and
 * image to show for it. One constructor takes the method from a ParamMethod; the other takes the
 * first method with the given name from Init's runtime type. The caption comes from a
 * DisplayNameAttribute, else from the Label and image of a first argument that is an Item, else
 * from the method name, and an IconAttribute overrides the image. If no method is found, Caption
 * stays "-", ImageIndex stays -1 and Parameters stays null.
 */
using System.Reflection;
using qualenix.Attributes;
using qualenix.core;
using System.ComponentModel;

namespace qualenix
{
    public class MethodDescription
    {
        private readonly CoreInit _init;
        private readonly MethodInfo _method_info;

        [Browsable(false)]
        public CoreInit Init
        {
            get { return _init; }         
        }

        public MethodInfo MethodInfo
        {
            get { return _method_info; }
        }

        public string Caption = "-";
        public int ImageIndex = -1;

        public object[] Parameters;

        public MethodDescription()
        {
        }

        public MethodDescription(CoreInit init, ParamMethod method, params object[] param)
        {
            _init = init;
            _method_info = method.Method;
            if (MethodInfo == null)
                return;
            object[] miAttr = MethodInfo.GetCustomAttributes(typeof(DisplayNameAttribute), true);
            if (miAttr.Length > 0)
                Caption = ((DisplayNameAttribute)miAttr[0]).DisplayName;
            else if (param.Length > 0 && param[0] is Item)
            {
                Item it = param[0] as Item;
                Caption = it.Label;
                ImageIndex = it.ImageIndex;
            }
            else
                Caption = MethodInfo.Name;

            miAttr = MethodInfo.GetCustomAttributes(typeof(IconAttribute), true);
            if (miAttr.Length > 0)
                ImageIndex = Images.GetMethodIconIndex(MethodInfo);
            Parameters = param;
        }
        
        public MethodDescription(CoreInit init, string method_name, params object[] param)
        {
            _init = init;
            // With overloads, whichever match GetMethods lists first is taken.
            foreach (MethodInfo mi in Init.GetType().GetMethods())
                if (mi.Name == method_name)
                {
                    _method_info = mi;
                    break;
                }
            if (MethodInfo == null)
                return;
            object[] miAttr = MethodInfo.GetCustomAttributes(typeof(DisplayNameAttribute), true);
            if (miAttr.Length > 0)
                Caption = ((DisplayNameAttribute)miAttr[0]).DisplayName;
            else if (param.Length > 0 && param[0] is Item)
            {
                Item it = param[0] as Item;
                Caption = it.Label;
                ImageIndex = it.ImageIndex;
            }
            else
                Caption = method_name;

            miAttr = MethodInfo.GetCustomAttributes(typeof(IconAttribute), true);
            if (miAttr.Length > 0)
                ImageIndex = Images.GetMethodIconIndex(MethodInfo);
            Parameters = param;
        }
    }
}
