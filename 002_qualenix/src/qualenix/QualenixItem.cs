/*
 * Wraps a remote item as a local tree node and builds its XML document, user list, role list,
 * method list and a dotted context id on first read, then caches them. The XML document is read,
 * replaced and disposed only under lockXmlDoc. Dispose releases the cached users, roles and
 * document before calling the base. Reset clears only the cached context id and version, so the id
 * is rebuilt from the owner chain on the next read.
 */
using talriZa;

namespace qualenix
{
	public class QualenixItem : Item
	{
		protected string _version;

		protected string _context_id;

		protected xmlDocument _xml_doc;

		private ItemList _users;

		private ItemList _roles;

		public object lockXmlDoc = new object();

		[System.ComponentModel.Browsable(false)]
		public virtual string DefaultView
		{
			get
			{
				return "ObjectView";
			}
		}

		[System.ComponentModel.Browsable(false)]
		public virtual xmlDocument XmlDoc
		{
			get
			{
				if (IsDisposed)
				{
					return null;
				}
				lock (lockXmlDoc)
				{
					if (_xml_doc == null)
					{
						_xml_doc = new xmlDocument();
						// A new document's query context is this item's FullId.
						_xml_doc.XQueryContextItem = FullId;
					}
					return _xml_doc;
				}
			}
			set
			{
				lock (lockXmlDoc)
				{
					_xml_doc = value;
				}
			}
		}

		[System.ComponentModel.Browsable(false)]
		public ItemList Users
		{
			get
			{
				// When RemoteItem is null, nothing is cached and null is returned, so the list is
				// tried again on the next read.
				if (_users == null && RemoteItem != null)
				{
					_users = new ItemList();
					QUALENIXItemList users = RemoteItem.Users;
					// The remote list is disposed once each user is wrapped.
					using (users)
					{
						foreach (QUALENIXUser item in users)
						{
							_users.Add(ItemFactory.ForceItem(this, item));
						}
					}
				}
				return _users;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public ItemList Roles
		{
			get
			{
				if (_roles == null && RemoteItem != null)
				{
					_roles = new ItemList();
					// An item with id "domain_admin" gets an empty, cached role list.
					if (Id != "domain_admin")
					{
						QUALENIXItemList roles = RemoteItem.Roles;
						foreach (QUALENIXRole item in roles)
						{
							_roles.Add(ItemFactory.ForceItem(this, item));
						}
					}
				}
				return _roles;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public override ItemList Methods
		{
			get
			{
				// Class methods are wrapped once under the type name; with no Class the base list
				// is cached instead.
				if (_methods == null)
				{
					if (Class != null)
					{
						_methods = new ItemList(UniqueType.Name);
						_methods.AddMethods(this, Class.Methods);
					}
					else
					{
						_methods = base.Methods;
					}
				}
				return _methods;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public virtual ItemList AllRoles
		{
			get
			{
				return Roles;
			}
		}

		[System.ComponentModel.DisplayName("Версия")]
		[System.ComponentModel.ReadOnly(true)]
		[System.ComponentModel.Browsable(false)]
		public virtual string Version
		{
			get
			{
				return string.Empty;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public virtual Dir Dir
		{
			get
			{
				return null;
			}
		}

		public virtual string ContextId
		{
			get
			{
				if (_context_id == null)
				{
					// A null ContextName returns empty without caching, so the id is recomputed on
					// the next call.
					if (ContextName == null)
					{
						return string.Empty;
					}
					// Example: owner id "a" and name "b" give "a.b"; a Connection owner gives just
					// "b".
					if (Owner != null && !(Owner is Connection))
					{
						_context_id = (Owner as QualenixItem).ContextId;
					}
					if (!string.IsNullOrEmpty(_context_id))
					{
						_context_id += ".";
					}
					_context_id += ContextName;
				}
				return _context_id;
			}
		}

		protected string ContextName
		{
			get
			{
				// Name is used only when Utils.checkContextName accepts it; otherwise Id is used.
				if (!Utils.checkContextName(Name))
				{
					return Id;
				}
				return Name;
			}
		}

		public QualenixItem()
		{
		}

		public QualenixItem(talriZa.QUALENIXItem item, Item own)
			: base(own)
		{
			RemoteItem = item;
		}

		public override void Dispose()
		{
			if (!IsDisposed)
			{
				if (_users != null)
				{
					_users.Dispose();
					_users = null;
				}
				if (_roles != null)
				{
					_roles.Dispose();
					_roles = null;
				}
				lock (lockXmlDoc)
				{
					if (_xml_doc != null)
					{
						((xmlNode)_xml_doc).Dispose();
						_xml_doc = null;
					}
				}
				base.Dispose();
			}
		}

		public override void Reset()
		{
			Reset(ResetDepth.Self, ResetGoal.All);
		}

		public override void Reset(ResetDepth depth, ResetGoal goal)
		{
			base.Reset(depth, goal);
			Reset(goal);
		}

		private void Reset(ResetGoal goal)
		{
			// The goal argument is ignored; both caches are always cleared.
			_context_id = null;
			_version = null;
		}

		public override void FireOnChange()
		{
			// Change events are held back while upd_level is above zero.
			if (upd_level > 0)
			{
				return;
			}
			base.FireOnChange();
		}
	}
}
