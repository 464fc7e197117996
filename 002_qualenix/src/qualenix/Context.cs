/*
 * Carries the objects a method call is made from: the method, the item it runs on, the item being
 * shown and the control. All four are held through WeakReference, so a Context kept by a handler
 * does not keep them alive, and each getter returns null once the target is collected or was never
 * given. State is created on first read. SourceClass prefers a class set explicitly over the
 * method's Source. Method.InvokeState and InvokeDrop place a Context on Init.Context before they
 * call a handler.
 */
using System;
using System.Windows.Forms;

namespace qualenix
{
    public sealed class Context
    {
        #region Переменные
        private MethodState _state;
        private Class _source_class;

        private WeakReference _viewItem;
        private WeakReference _control;
        private WeakReference _runable;
        private WeakReference _method;
        #endregion
        #region Свойство
        internal Item ViewItem
        {
            get 
            {
                if (_viewItem == null || !_viewItem.IsAlive)
                    return null;
                return _viewItem.Target as Item;
            }
        }
        public Control Control
        {
            get
            {
                if (_control == null || !_control.IsAlive)
                    return null; 
                return _control.Target as Control;
            }
        }
        public Item Runable
        {
            get
            {
                if (_runable == null || !_runable.IsAlive)
                    return null;
                return _runable.Target as Item;
            }
        }
        public Method Method
        {
            get 
            {
                if (_method == null || !_method.IsAlive)
                    return null;
                return _method.Target as Method;
            }
        }
        internal MethodState State
        {
            // Created on first read, so callers never see null unless they set it to null, and
            // then the next read creates a fresh one.
            get { return _state ?? (_state = new MethodState()); }
            set { _state = value; }
        }

        public Class SourceClass
        {
            // An explicitly set class wins, and setting it back to null makes the getter fall back
            // to Method.Source again.
            get 
            {
                if (_source_class != null)
                    return _source_class;
                if (Method == null)
                    return null;
                return Method.Source;
            }
            set 
            {
                _source_class = value;
            }
        }
        #endregion

        /// <summary>
        /// Built with the private constructor, so all weak references are null and every getter
        /// returns null. Because this single static instance is shared, its lazily created State is
        /// shared by everyone using Empty.
        /// </summary>
        internal static Context Empty = new Context();
        
        private Context()
        {
        }

        public Context(Method method, Item runable, Item viewItem, Control ctrl)
        {
            this._control = new WeakReference(ctrl);
            this._method = new WeakReference(method);
            this._runable = new WeakReference(runable);
            this._viewItem = new WeakReference(viewItem);
        }

        public override string ToString()
        {
            // Without a live Runable this returns the type name from object.ToString; otherwise it
            // returns the item type, a colon and the item's own text.
            if (Runable == null)
                return base.ToString();
            return Runable.ItemType.ToString() + ": " + (Runable == null ? null : Runable.ToString());
        }
    }
}
