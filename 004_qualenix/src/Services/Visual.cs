/*
 * Walks a Windows Forms object graph and strips resources from each object it reaches: it nulls an
 * ImageList property, disposes the Events handler list, and in some variants calls Dispose. Each
 * public entry point first replaces the shared static marker, then recurses through drop-down
 * items, lists, menus, controls, tool strip items, context menus and the private components
 * container. Each visited control, menu and drop-down item gets the marker written into its Tag.
 * Seeing the marker again ends that branch, so cycles and repeats are skipped. Every object's
 * children are handled before the object itself.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace qualenix.Services
{
    public sealed class Visual
    {
        /// <summary>
        /// A private type, so no outside code can place an instance in a Tag; matching is by
        /// reference to the current marker.
        /// </summary>
        private sealed class ClearedMark
        { }

        /// <summary>
        /// The marker for the walk in progress; replacing it makes Tags left by earlier walks no
        /// longer match.
        /// </summary>
        static ClearedMark clearedMark = new ClearedMark();

        /// <summary>
        /// Only ImageList is cleared here, and only if the object has a writable property of that
        /// name.
        /// </summary>
        static void __ClearBeforeBaseAction(object obj)
        {
            ClearProperty(obj, "ImageList");
        }

        static void __ClearAfterBaseAction(object obj)
        {
            ClearEvents(obj);
        }

        /// <summary>
        /// Dispose runs before the event list is dropped.
        /// </summary>
        static void __ClearAfterBaseAndDisposeAction(object obj)
        {
            Dispose(obj);
            __ClearAfterBaseAction(obj);
        }

        static void __ClearAllAction(object obj)
        {
            __ClearBeforeBaseAction(obj);
            __ClearAfterBaseAction(obj);
        }

        /// <summary>
        /// Clears ImageList first, then disposes, then drops the event list.
        /// </summary>
        static void __ClearAllAndDisposeAction(object obj)
        {
            __ClearBeforeBaseAction(obj);
            __ClearAfterBaseAndDisposeAction(obj);
        }

        /// <summary>
        /// Descendants are cleared and disposed, while the root object itself is cleared but left
        /// undisposed.
        /// </summary>
        public static void ClearAndChildsDispose(object ctrl)
        {
            clearedMark = new ClearedMark();
            Clear(ctrl, __ClearAllAndDisposeAction, __ClearAllAction);
        }

        /// <summary>
        /// The root and every descendant are cleared and disposed.
        /// </summary>
        public static void ClearAndDispose(object ctrl)
        {
            clearedMark = new ClearedMark();
            Clear(ctrl, __ClearAllAndDisposeAction);
        }

        public static void Clear(object obj)
        {
            clearedMark = new ClearedMark();
            Clear(obj, __ClearAllAction);
        }

        /// <summary>
        /// Only ImageList properties are nulled; event handlers and disposal are untouched.
        /// </summary>
        public static void ClearBeforeBase(object obj)
        {
            clearedMark = new ClearedMark();
            Clear(obj, __ClearBeforeBaseAction);
        }

        /// <summary>
        /// Descendants are disposed and lose their handlers; the root only loses its handlers, and
        /// no ImageList is touched.
        /// </summary>
        public static void ClearAfterBase(object obj)
        {
            clearedMark = new ClearedMark();
            Clear(obj, __ClearAfterBaseAndDisposeAction, __ClearAfterBaseAction);
        }

        static void Clear(
              object obj
            , Action<object> clear_func)
        {
            Clear(obj, clear_func, clear_func);
        }

        /// <summary>
        /// A null object is ignored. Children are processed before the object itself, so the
        /// object's own action comes last.
        /// </summary>
        static void Clear(
              object obj
            , Action<object> clear_child_func
            , Action<object> clear_obj_func)
        {
            if (obj == null)
            {
                return;
            }

            ClearChilds(obj, clear_child_func);
            clear_obj_func(obj);
        }


        /// <summary>
        /// The type checks are not exclusive: an object matching several types, such as a
        /// ToolStrip, which is also a Control, goes through every matching branch. An early return
        /// on an already marked object also skips its components container.
        /// </summary>
        static void ClearChilds(
              object obj
            , Action<object> clear_func)
        {
            ToolStripDropDownItem item = obj as ToolStripDropDownItem;
            if (item != null)
            {
                // Reference comparison with the current marker; a ClearedMark left by an older
                // walk does not stop this one.
                if (item.Tag is ClearedMark && item.Tag == clearedMark)
                {
                    return;
                }

                item.Tag = clearedMark;
                if (item.DropDown != null)
                {
                    Clear(item.DropDown.Items, clear_func);
                    Clear(item.DropDown, clear_func);
                }
                Clear(item.DropDownItems, clear_func);
            }

            // Lists carry no marker, so the same list reached twice is walked twice; only its
            // marked elements stop early.
            IList list = obj as IList;
            if (list != null)
            {
                Clear(list, clear_func);
            }

            Menu menu = obj as Menu;
            if (menu != null)
            {
                if (menu.Tag is ClearedMark && menu.Tag == clearedMark)
                {
                    return;
                }

                menu.Tag = clearedMark;
                Clear(menu.MenuItems, clear_func);
            }

            // A control is marked before its strip items, context menus and child controls are
            // visited.
            Control ctrl = obj as Control;
            if (ctrl != null)
            {
                if (ctrl.Tag is ClearedMark && ctrl.Tag == clearedMark)
                {
                    return;
                }

                ctrl.Tag = clearedMark;
                ToolStrip strip = obj as ToolStrip;
                if (strip != null)
                {
                    Clear(strip.Items, clear_func);
                }

                if (ctrl.ContextMenuStrip != null)
                {
                    Clear(ctrl.ContextMenuStrip, clear_func);
                }

                if (ctrl.ContextMenu != null)
                {
                    Clear(ctrl.ContextMenu, clear_func);
                }

                Clear(ctrl.Controls, clear_func);
            }

            ClearContainedComponents(obj, clear_func);
        }

        /// <summary>
        /// Applies the action to each entry of a "components" IContainer field. That field is the
        /// one Windows Forms designers generate, as CreateFieldControl below declares.
        /// </summary>
        static void ClearContainedComponents(
              object obj
            , Action<object> clear_func)
        {
            if (obj == null)
            {
                return;
            }

            // With NonPublic, GetField finds a private field only when the object's own class
            // declares it, not a base class.
            FieldInfo fi = obj.GetType().GetField(
                  "components"
                , BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            if (fi == null)
            {
                return;
            }

            IContainer cont = fi.GetValue(obj) as IContainer;
            if (cont == null || cont.Components == null)
            {
                return;
            }
            // Components is read afresh on every pass. Counting down keeps the lower indices valid
            // when clearing an entry removes it from the container, as a disposed sited component
            // does.
            for (int i = cont.Components.Count - 1; i >= 0; --i)
            {
                object obj_i = cont.Components[i];
                if (obj_i != null)
                {
                    Clear(obj_i, clear_func);
                }
            }
        }

        /// <summary>
        /// Uses a fresh marker and the non-disposing action.
        /// </summary>
        public static void Clear(IList list)
        {
            clearedMark = new ClearedMark();
            Clear(list, __ClearAllAction);
        }

        static void Clear(
              IList list
            , Action<object> clear_func)
        {
            if (list == null)
            {
                return;
            }
            // Clearing an element can shrink the list, for example when a disposed control leaves
            // its parent's Controls. The Count check skips indexes that are gone: with three
            // items, if handling index 2 removes two, index 1 is skipped and index 0 is still
            // handled.
            for (int i = list.Count - 1; i >= 0; --i)
            {
                if (list.Count > i)
                {
                    object obj = list[i];
                    if (obj != null)
                    {
                        Clear(obj, clear_func);
                    }
                }
            }
        }

        /// <summary>
        /// Component.Events is protected, hence the NonPublic flag. Disposing the list drops every
        /// handler in it. A missing or unreadable property does nothing, and exceptions from the
        /// read or dispose are swallowed.
        /// </summary>
        public static void ClearEvents(object item)
        {
            if (item == null)
            {
                return;
            }
            PropertyInfo events_info = item.GetType().GetProperty("Events",
                  BindingFlags.Instance
                | BindingFlags.Public
                | BindingFlags.NonPublic
            );
            if (events_info == null)
            {
                return;
            }
            if (events_info.CanRead == false)
            {
                return;
            }
            try
            {
                EventHandlerList events = events_info.GetValue(item, null) as EventHandlerList;
                if (events != null)
                {
                    events.Dispose();
                }
            }
            catch { }
        }

        /// <summary>
        /// The property is set to null only when it exists and is writable; any exception from the
        /// setter is swallowed.
        /// </summary>
        public static void ClearProperty(object item, string property_name)
        {
            if (item == null)
            {
                return;
            }
            PropertyInfo image_info = item.GetType().GetProperty(property_name,
                  BindingFlags.Instance
                | BindingFlags.Public
                | BindingFlags.NonPublic
                | BindingFlags.SetProperty
            );
            if (image_info == null || image_info.CanWrite == false)
            {
                return;
            }
            try
            {
                image_info.SetValue(item, null, null);
            }
            catch { }
        }

        /// <summary>
        /// A null item counts as disposed. A missing or unreadable property, a null or non-bool
        /// value, or an exception all give false.
        /// </summary>
        public static bool IsDisposed(object item)
        {
            if (item == null)
            {
                return true;
            }
            PropertyInfo isdisposed_info = item.GetType().GetProperty("IsDisposed",
                BindingFlags.Instance
                | BindingFlags.Public
                | BindingFlags.NonPublic
                | BindingFlags.GetProperty
            );
            if (isdisposed_info == null)
            {
                return false;
            }
            if (isdisposed_info.CanRead == false)
            {
                return false;
            }
            try
            {
                object obj = isdisposed_info.GetValue(item, null);
                if (obj == null)
                {
                    return false;
                }
                if (obj is bool)
                {
                    return (bool)obj;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Objects that are not IDisposable are ignored, and exceptions from Dispose are swallowed.
        /// </summary>
        public static void Dispose(object item)
        {
            try
            {
                IDisposable disposable = item as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads the private events field of Component directly. It returns false when either
        /// argument is null, the field cannot be found, or src's field holds no list. Otherwise
        /// dst's old list and its handlers are discarded and replaced by a new list holding src's
        /// entries.
        /// </summary>
        public static bool CopyEvents(Component src, Component dst)
        {
            if (src == null || dst == null)
            {
                return false;
            }
            FieldInfo event_info = typeof(Component).GetField(
                  "events"
                , BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField
            );
            if (event_info == null)
            {
                return false;
            }
            EventHandlerList src_list = event_info.GetValue(src) as EventHandlerList;
            if (src_list == null)
            {
                return false;
            }
            EventHandlerList dst_list = event_info.GetValue(dst) as EventHandlerList;
            if (dst_list != null)
            {
                dst_list.Dispose();
            }
            dst_list = new EventHandlerList();
            // The delegates are added to the new list, so src and dst then share the same handler
            // instances.
            dst_list.AddHandlers(src_list);
            event_info.SetValue(dst, dst_list);
            return true;
        }
    }
}
