using System;
using System.Windows.Forms;

namespace qualenix
{
    /// <summary>
    /// Tag of a menu entry made by Menus: the method, the item it runs on and the item shown.
    /// </summary>
    public struct RunableStruct
    {
        public Method Method;
        public Item Runable;
        public Item ViewContext;

        public RunableStruct(Method method, Item runable, Item view_context)
        {
            Method = method;
            Runable = runable;
            ViewContext = view_context;
        }
    }

    /// <summary>
    /// Context menus built from an item's methods; each entry's look comes from the method's state
    /// (its state_&lt;Name&gt; handler).
    /// </summary>
    public static class Menus
    {
        public static ToolStripSeparator CreateSeparator()
        {
            return new ToolStripSeparator();
        }

        /// <summary>
        /// Adds an entry for every active method of runContext that may run on it from viewContext
        /// with the item's access level, then applies their states.
        /// </summary>
        public static void CreateMenuItems(ToolStripItemCollection items, Item runContext, Item viewContext)
        {
            if (items == null || runContext == null) return;
            foreach (Method method in runContext.Methods.Sorted)
            {
                try
                {
                    if (!CheckMethod(method, runContext, viewContext)) continue;
                    ToolStripMenuItem item = new ToolStripMenuItem(method.Label)
                    {
                        Tag = new RunableStruct(method, runContext, viewContext),
                        ImageIndex = method.ImageIndex,
                        ToolTipText = method.Description
                    };
                    // Return marks the default command; it is no menu shortcut.
                    if (method.ShortCut != Keys.None && method.ShortCut != Keys.Return && ToolStripManager.IsValidShortcut(method.ShortCut))
                        item.ShortcutKeys = method.ShortCut;
                    item.Click += OnMethodClick;
                    items.Add(item);
                }
                catch (Exception ex)
                {
                    Messages.showException(ex);
                }
            }
            CheckMenuState(items);
        }

        private static bool CheckMethod(Method method, Item runContext, Item viewContext)
        {
            Class cls = runContext as Class;
            return method.Active
                   && method.CheckRunableItem(runContext)
                   && method.CheckViewItem(viewContext ?? runContext)
                   && method.AccessLevel <= runContext.AccessLevel
                   && !(method.IgnoreAbstract && cls != null && cls.IsAbstract);
        }

        /// <summary>
        /// Shows, enables, renames and re-icons the entries made by CreateMenuItems from their
        /// methods' current state; the state's extra entries become sub-entries.
        /// </summary>
        public static void CheckMenuState(ToolStripItemCollection items)
        {
            if (items == null) return;
            foreach (ToolStripItem item in items)
            {
                if (!(item.Tag is RunableStruct)) continue;
                RunableStruct rs = (RunableStruct)item.Tag;
                MethodState state = rs.Runable.State(rs.ViewContext, rs.Method, ViewModes.Menu);
                item.Visible = state.Visible;
                item.Enabled = state.Enabled;
                if (!string.IsNullOrEmpty(state.DisplayName)) item.Text = state.DisplayName;
                if (!string.IsNullOrEmpty(state.Description)) item.ToolTipText = state.Description;
                if (state.IconIndex >= 0) item.ImageIndex = state.IconIndex;

                ToolStripMenuItem menu = item as ToolStripMenuItem;
                if (menu == null) continue;
                menu.DropDownItems.Clear();
                foreach (MethodDescription md in state.Extention)
                {
                    ToolStripMenuItem sub = new ToolStripMenuItem(md.Caption) { Tag = md, ImageIndex = md.ImageIndex };
                    sub.Click += OnDescriptionClick;
                    menu.DropDownItems.Add(sub);
                }
            }
        }

        private static void OnMethodClick(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            // An entry with sub-entries only opens them.
            if (item == null || item.DropDownItems.Count > 0 || !(item.Tag is RunableStruct)) return;
            RunableStruct rs = (RunableStruct)item.Tag;
            Run(rs.Method, rs.Runable, rs.ViewContext);
        }

        /// <summary>
        /// Runs a command chosen in a menu or by its keys. A view (a method giving a control: ViewControl, or View
        /// as 'XML' and 'Редактор объекта' are marked) opens in the program's view form on the item, as the view
        /// toolbar opens a parent's view; the form is the main assembly's, looked up by name.
        /// </summary>
        public static void Run(Method method, Item runable, Item viewContext)
        {
            Type viewForm = (method.MethodType & (MethodType.ViewControl | MethodType.View)) != 0 && Utils.MainAssembly != null
                ? Utils.MainAssembly.GetType("qualenix.ViewForm") : null;
            if (viewForm != null)
                Common.OpenForm((Form)Activator.CreateInstance(viewForm, runable, method.Name));
            else
                (viewContext ?? runable).RunMethod(null, runable, method);
        }

        private static void OnDescriptionClick(object sender, EventArgs e)
        {
            MethodDescription md = ((ToolStripItem)sender).Tag as MethodDescription;
            if (md == null || md.MethodInfo == null) return;
            try
            {
                md.MethodInfo.Invoke(md.Init, md.Parameters);
            }
            catch (Exception ex)
            {
                Messages.showException(ex.InnerException ?? ex);
            }
        }
    }
}
