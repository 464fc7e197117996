/*
 * Base class for method hosts that exposes pieces of the current Context as protected properties
 * and discovers its own methods by reflection. State, Control, RunItem and ViewItem are read
 * straight from Context, so Context must be assigned before any of them is read, or a
 * NullReferenceException follows. Host, Domain, Base and Class first cast the run item and then
 * fall back to asking it. GetMethods builds a name-keyed method list once and caches it.
 * GetStateMethod and GetDropMethod find nonpublic instance methods by prefix and cache each
 * lookup. Dispose drops the cached method list so that it can be rebuilt.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;

using qualenix;
namespace qualenix.core
{
    public class CoreInit : IDisposable
    {
        protected MethodState State { get { return Context.State; } set { Context.State = value; } }

        [System.ComponentModel.Browsable(false)]
        protected Control Control { get { return Context.Control; } }

        [Obsolete("Надо использовать RunItem"), System.ComponentModel.Browsable(false)]
        protected Item Runable { get { return Context.Runable; } }

        [System.ComponentModel.Browsable(false)]
        protected Item RunItem { get { return Context.Runable; } }


        [System.ComponentModel.Browsable(false)]
        protected Item ViewItem { get { return Context.ViewItem; } }


        protected Connection Connection { get { return qualenix.ItemFactory.Connection; } }



        /// <summary>
        /// Returns the run item itself when it is a Host, otherwise the run item's Host, or null
        /// when there is no run item; Domain, Base and Class follow the same pattern.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        protected Host Host { get { return RunItem as Host ?? RunItem?.Host; } }
        

        [System.ComponentModel.Browsable(false)]
        protected Domain Domain { get { return RunItem as Domain ?? RunItem?.Domain; } }

        [System.ComponentModel.Browsable(false)]
        protected StorageDomain Base { get { return RunItem as StorageDomain ?? RunItem?.Base; } }

        [System.ComponentModel.Browsable(false)]
        protected Class Class { get { return RunItem as Class ?? RunItem?.Class; } }

        /// <summary>
        /// Returns the run item as a DataField if it is one, otherwise as a Field, otherwise null.
        /// </summary>
        protected Field Field { get { return DataField ?? RunItem as Field; } }
        protected DataField DataField { get { return RunItem as DataField; } }


	    [System.ComponentModel.Browsable(false)]
        protected Class SourceClass { get { return Context.SourceClass ?? _source_class; } }

        private Class _source_class;
        [Obsolete("Не использовать")]
        public Context Context;
        /// <summary>
        /// Checks the cases in order: an Object run item itself; a non-empty ObjectList, whose
        /// first entry is resolved through Class.GetObject; a DataField, giving its Object.
        /// Otherwise null. ObjectList reads this property only after its own Object and ObjectList
        /// checks have failed, so the two properties never loop.
        /// </summary>
        protected Object Object
        {
            get
            {
                if (RunItem is Object) return RunItem as Object;
                if ((RunItem is ObjectList) && (this.ObjectList.Count > 0)) return this.Class.GetObject(this.ObjectList[0]);
                if (RunItem is DataField) return (RunItem as DataField).Object;
                return null;
            }
        }

        /// <summary>
        /// Never returns null. A single object is wrapped in a new list on every read, so changes
        /// to that list are lost unless the run item is itself an ObjectList.
        /// </summary>
        protected ObjectList ObjectList
        {
            get
            {
                if (RunItem is ObjectList) return RunItem as ObjectList;
                if (RunItem is Object) return new ObjectList(RunItem as Object);
                if (Object != null) return new ObjectList(Object);

                return new ObjectList();
            }
        }

        /// <summary>
        /// Wraps a run item that is not a list in a new single-item list on each read.
        /// </summary>
        protected ItemList ItemList
        {
            get
            {
                if (RunItem is ItemList) return RunItem as ItemList;
                if (RunItem != null) return new ItemList(RunItem);
                if (Class == null) return null;

                return new ItemList(Class);
            }
        }


        /// <summary>
        /// Found by name through GetStateMethod("visible_objects"), since it is a nonpublic
        /// instance method with the state_ prefix; it shows the command only when at least one
        /// object is present.
        /// </summary>
        protected void state_visible_objects()
        {
            State.Visible = ((ObjectList != null) && (ObjectList.Count > 0));
        }

        [qualenix.Attributes.Modifieres(MethodArea.Public)]
        [qualenix.Attributes.Active(false)]
        public virtual void RegFileExt() { }


	    /// <summary>
	    /// Built once per instance; later GetMethods calls return it whatever class they pass.
	    /// </summary>
	    private ItemList methods;
        /// <summary>
        /// Lists public instance and static methods, skipping property accessors and operators as
        /// well as the names in exclude_methods. When cls is non-null, it also drops methods
        /// declared in the main, library or core assemblies. Because the first call's result is
        /// cached, _source_class keeps the first cls passed.
        /// </summary>
        protected internal virtual ItemList GetMethods(Class cls)
        {
            if (methods != null) return methods;

	        _source_class = cls;

            MethodInfo[] mi = GetType().GetMethods();
            methods	= new ItemList(UniqueType.Name);
            for(int k1=0;k1<mi.Length;k1++)
                if (
                    mi[k1].IsPublic
                    && !mi[k1].IsSpecialName                    
                    && (cls == null || ((
                        mi[k1].Module.Assembly != Utils.MainAssembly
                    )&&(
                        mi[k1].Module.Assembly != Utils.LibAssembly
                    )&&(
                        mi[k1].Module.Assembly != Utils.CoreAssembly
                    )))
                    && !exclude_methods.Contains(mi[k1].Name)
                )
                {
                    Method m = new Method(mi[k1], cls, cls);
                    methods.Add(m);
                }
            return methods;
        }

	    /// <summary>
	    /// Lookup caches keyed by the prefixed name; a null entry records that no method was found,
	    /// so the name is not searched again.
	    /// </summary>
	    private readonly System.Collections.Generic.SortedDictionary<string,MethodInfo> states = new System.Collections.Generic.SortedDictionary<string,MethodInfo>();
	    private readonly System.Collections.Generic.SortedDictionary<string,MethodInfo> drops = new System.Collections.Generic.SortedDictionary<string,MethodInfo>();

        
        /// <summary>
        /// Shared by all instances; keeps the object and remoting members, as well as GetMethods
        /// itself, out of the method list.
        /// </summary>
        static readonly Wintellect.PowerCollections.Set<string> exclude_methods = new Wintellect.PowerCollections.Set<string>("GetType;ToString;Equals;GetHashCode;CreateObjRef;GetLifetimeService;InitializeLifetimeService;GetMethods".Split(';'));

        /// <summary>
        /// Adds the prefix when it is missing, so "visible_objects" becomes
        /// "state_visible_objects". Only nonpublic instance methods match, so a public state_
        /// method yields null, and that null is cached.
        /// </summary>
        protected internal virtual MethodInfo GetStateMethod(string name)
        {
            if (!name.StartsWith("state_")) name = "state_"+name;

	        MethodInfo m;
	        if (states.TryGetValue(name, out m))
                return m;

	        m = GetType().GetMethod(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
	        states.Add(name, m);
	        return m;
        }

        /// <summary>
        /// Works like GetStateMethod but with the "drop_" prefix and its own cache.
        /// </summary>
        public virtual MethodInfo GetDropMethod(string name)
        {
            if (!name.StartsWith("drop_")) name = "drop_" + name;

	        MethodInfo m;
	        if (drops.TryGetValue(name, out m))
		        return m;

	        m = GetType().GetMethod(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
	        drops.Add(name, m);
	        return m;
        }

        /// <summary>
        /// The states and drops caches are kept. A second call does nothing, and a later GetMethods
        /// call rebuilds the list.
        /// </summary>
        public void Dispose()
        {
            if (methods != null)
            {
                methods.Dispose();
                methods = null;
            }
        }
    }
}
