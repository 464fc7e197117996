/*
 * Maps client-side object event handler names onto the attributes of one XML element under the
 * context item's root, and shows them as string properties in a property grid. EventPropertyItem
 * finds that element lazily: Root selects it by ElementName, with an optional Name predicate, and
 * caches it, while ForceRoot creates it when it is missing and stamps it with Name and an ID.
 * ClientClassEvents uses the element name LOCAL_EVENTS and reads and writes each handler through
 * GetAttrValue and SetAttrValue, keyed by attribute name; only OnChange is cached. ToString
 * summarizes which handlers are set.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using qualenix.Attributes;
namespace qualenix
{
	/// <summary>
	/// Shared base for event sets whose values live in a single child element of ContextItem.Root;
	/// subclasses supply only ElementName and their attribute-backed properties.
	/// </summary>
	public class EventPropertyItem: PropertyItem
	{

		#region свойства
		/// <summary>
		/// Browsable(false) keeps the raw XML element out of the property grid, so only the handler
		/// properties are shown.
		/// </summary>
		[Browsable(false)]
		public override xmlElement Root
		{
			get
			{
				// The lookup runs only while nothing is cached and the context root exists; a null
				// result is not cached, so the lookup is repeated on the next get.
				if (_root == null && ContextItem.Root != null)
				{
					// Builds an XPath such as LOCAL_EVENTS[@Name='Main'] when Name is "Main", or
					// plain LOCAL_EVENTS when Name is null or empty.
					string xpath=ElementName;
					if(!string.IsNullOrEmpty(Name))
                        xpath+="[@Name='"+Name+"']";

					// Name is spliced into the quoted predicate as it is, so a Name containing a
					// single quote changes the meaning of the expression.
					_root = ContextItem.Root.SelectElement(xpath);
				}
				return _root;
			}
			set { _root = value; }
		}

		/// <summary>
		/// Write paths go through this property, which goes beyond Root by creating the element
		/// when the lookup finds nothing.
		/// </summary>
		protected override xmlElement ForceRoot
		{
			get
			{              
              // Calling Root first means an existing element, matched by Name, is reused, and
              // creation happens only when none matches.
              if (Root == null && ContextItem.Root != null)
              {
                  // Creation uses ElementName alone, without the Name predicate; the Name
                  // attribute is then set below, so a later Root lookup with the same Name can
                  // find this element.
                  _root = ContextItem.Root.ForceElement(ElementName);
                  if(_root!=null)
                  {
                       _root.SetAttribute("Name",Name);
                                            
                       // SetID is called only on a newly created element and never on one found by
                       // Root.
                       _root.SetID();
                  }
              }
              return _root;
			}
		}
		#endregion

		#region конструкторы
		/// <summary>
		/// Parameterless constructor; no context item is passed to the base here.
		/// </summary>
		public EventPropertyItem() {}

		public EventPropertyItem(Item item): base(item) {}
		#endregion
	}

	/// <summary>
	/// Client-side handler set stored in the LOCAL_EVENTS element; every property except OnChange
	/// goes straight to the XML attribute on each access.
	/// </summary>
	public sealed class ClientClassEvents: EventPropertyItem
	{
		/// <summary>
		/// Cache for OnChange; null means "read again from the attribute", so a missing attribute
		/// is re-read on every get.
		/// </summary>
		private string _on_change_value;

		#region свойства

		/// <summary>
		/// Root and ForceRoot use this value to locate or create the element.
		/// </summary>
		protected override string ElementName
		{
			get
			{
				return "LOCAL_EVENTS";
			}
		}

		/// <summary>
		/// Each handler property below pairs a grid label and category with the method-list editor,
		/// which is named by its type-name string, and with the same RunContext set of item types.
		/// </summary>
		[Browsable(true)]
		[Category("События на клиенте")]
		[Description("Укажите метод, который будет вызываться при создании нового объекта в классе")]
		[DisplayName("При создании объекта")]
		[Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof (UITypeEditor))]
		[RunContext(ItemType.Connection|ItemType.Developer|ItemType.Object|ItemType.Module|ItemType.Solution|ItemType.Config|ItemType.RootPart|ItemType.Organization|ItemType.DomainUser|ItemType.WorkPart|ItemType.DevPart|ItemType.SysPart|ItemType.ArcPart|ItemType.Executable)]
		public string OnCreateObject
		{
			// The attribute key is "OnCreate", not the property name; existing XML has to use this
			// key.
			get { return GetAttrValue("OnCreate"); }
			set { SetAttrValue("OnCreate", value); }
		}

		[Browsable(true)]
		[Category("События на клиенте")]
		[Description("Укажите метод, который будет вызываться перед удалении объекта из класса")]
		[DisplayName("Перед удалением объекта")]
		[Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof (UITypeEditor))]
		[RunContext(ItemType.Connection|ItemType.Developer|ItemType.Object|ItemType.Module|ItemType.Solution|ItemType.Config|ItemType.RootPart|ItemType.Organization|ItemType.DomainUser|ItemType.WorkPart|ItemType.DevPart|ItemType.SysPart|ItemType.ArcPart|ItemType.Executable)]
		public string BeforeObjectDelete
		{
			get { return GetAttrValue("BeforeObjectDelete"); }
			set { SetAttrValue("BeforeObjectDelete", value); }
		}
		[Browsable(true)]
		[Category("События на клиенте")]
		[Description("Укажите метод, который будет вызываться при удалении объекта из класса")]
		[DisplayName("При удалении объекта")]
		[Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof (UITypeEditor))]
		[RunContext(ItemType.Connection|ItemType.Developer|ItemType.Object|ItemType.Module|ItemType.Solution|ItemType.Config|ItemType.RootPart|ItemType.Organization|ItemType.DomainUser|ItemType.WorkPart|ItemType.DevPart|ItemType.SysPart|ItemType.ArcPart|ItemType.Executable)]
		public string OnDelete
		{
			get { return GetAttrValue("OnDelete"); }
			set { SetAttrValue("OnDelete", value); }
		}

		[Browsable(true)]
		[Category("События на клиенте")]
		[Description("Укажите метод, который будет вызываться после удалении объекта из класса")]
		[DisplayName("После удалении объекта")]
		[Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof (UITypeEditor))]
		[RunContext(ItemType.Connection|ItemType.Developer|ItemType.Object|ItemType.Module|ItemType.Solution|ItemType.Config|ItemType.RootPart|ItemType.Organization|ItemType.DomainUser|ItemType.WorkPart|ItemType.DevPart|ItemType.SysPart|ItemType.ArcPart|ItemType.Executable)]
		public string AfterObjectDelete
		{
			get { return GetAttrValue("AfterObjectDelete"); }
			set { SetAttrValue("AfterObjectDelete", value); }
		}
		[Browsable(true)]
		[Category("События на клиенте")]
		[Description("Укажите метод, который будет вызываться при изменении объекта в классе")]
		[DisplayName("При изменении объекта")]
		[Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof (UITypeEditor))]
		[RunContext(ItemType.Connection|ItemType.Developer|ItemType.Object|ItemType.Module|ItemType.Solution|ItemType.Config|ItemType.RootPart|ItemType.Organization|ItemType.DomainUser|ItemType.WorkPart|ItemType.DevPart|ItemType.SysPart|ItemType.ArcPart|ItemType.Executable)]
		public string OnChange
		{
            // Unlike its siblings, this getter caches the attribute value after the first non-null
            // read.
            get
            {
                if (_on_change_value == null)
                    _on_change_value = GetAttrValue("OnChange");
                
                return (_on_change_value);                       
            }
			set {
                // Clearing the cache before the write makes the next get read the stored
                // attribute, not the old value.
                _on_change_value = null;					
                SetAttrValue("OnChange", value);                
            }
		}
		[Browsable(true)]
		[Category("События на клиенте")]
		[Description("Укажите метод, который будет вызываться при установлении ссылки на объект")]
		[DisplayName("При ссылке на объект")]
		[Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof (UITypeEditor))]
		[RunContext(ItemType.Connection|ItemType.Developer|ItemType.Object|ItemType.Module|ItemType.Solution|ItemType.Config|ItemType.RootPart|ItemType.Organization|ItemType.DomainUser|ItemType.WorkPart|ItemType.DevPart|ItemType.SysPart|ItemType.ArcPart|ItemType.Executable)]
		public string OnLink
		{
			get { return GetAttrValue("OnLink"); }
			set { SetAttrValue("OnLink", value); }
		}
		[Browsable(true)]
		[Category("События на клиенте")]
		[Description("Укажите метод, который будет вызываться при сохранении объекта в классе")]
		[DisplayName("После сохранения объекта")]
		[Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof (UITypeEditor))]
		[RunContext(ItemType.Connection|ItemType.Developer|ItemType.Object|ItemType.Module|ItemType.Solution|ItemType.Config|ItemType.RootPart|ItemType.Organization|ItemType.DomainUser|ItemType.WorkPart|ItemType.DevPart|ItemType.SysPart|ItemType.ArcPart|ItemType.Executable)]
		public string OnSave
		{
			get { return GetAttrValue("OnSave"); }
			set { SetAttrValue("OnSave", value); }
		}

		[Browsable(true)]
		[Category("События на клиенте")]
		[Description("Укажите метод, который будет вызываться при сохранении объекта в классе")]
		[DisplayName("Перед сохранением объекта")]
		[Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof (UITypeEditor))]
		[RunContext(ItemType.Connection|ItemType.Developer|ItemType.Object|ItemType.Module|ItemType.Solution|ItemType.Config|ItemType.RootPart|ItemType.Organization|ItemType.DomainUser|ItemType.WorkPart|ItemType.DevPart|ItemType.SysPart|ItemType.ArcPart|ItemType.Executable)]
		public string BeforeObjectSave
		{
			get { return GetAttrValue("BeforeObjectSave"); }
			set { SetAttrValue("BeforeObjectSave", value); }
		}
		#endregion

		#region конструкторы
		/// <summary>
		/// The class is passed to the base as the context item whose root holds LOCAL_EVENTS.
		/// </summary>
		public ClientClassEvents(Class cls) :base(cls) {}
		#endregion
		
		/// <summary>
		/// Returns a ';'-joined list of labels for the handlers that are set, with an empty entry
		/// for each unset one and a trailing empty entry; whatever StringJoin does with the empty
		/// entries decides the final text.
		/// </summary>
		public override string ToString()
		{    
			// Six handlers take part, and their labels differ from the property names:
			// OnCreateObject shows as OnObjectCreate and OnSave as AfterObjectSave, while
			// BeforeObjectDelete and AfterObjectDelete are not listed.
			return Utils.StringJoin(new string[]{
                        !string.IsNullOrEmpty(OnCreateObject)?"OnObjectCreate":string.Empty,
												!string.IsNullOrEmpty(OnDelete)?"OnObjectDelete":string.Empty,
                        !string.IsNullOrEmpty(OnChange)?"OnObjectChange":string.Empty,
                        !string.IsNullOrEmpty(OnLink)?"OnObjectLink":string.Empty,
                        !string.IsNullOrEmpty(OnSave)?"AfterObjectSave":string.Empty,
                        !string.IsNullOrEmpty(BeforeObjectSave)?"BeforeObjectSave":string.Empty,
												string.Empty}, ";");
	  }

	}
}
