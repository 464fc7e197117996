/*
 * A domain that finds and caches its parent host, copies itself with its subdomains and classes
 * into another domain, and chooses between itself and the root-part original found on that host.
 * ParentHost runs a small state machine. The first read asks RemoteDomain for the host id, then
 * Connection.FindHost, and records found, undefined or not found, so later reads skip the server.
 * Reset clears that state along with the cached Lastest result and the cached addition text.
 * InheritToEx creates the copy on the server from trimmed XML, then copies the children one by one
 * through their own InheritTo.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using talriZa;

namespace qualenix
{
	public class ComponentDomain: Domain
	{
		/// <summary>
		/// Cache state for ParentHost. UNDEFINED and NOT_FOUND both make the getter return null
		/// until Reset sets the state back to UNINITIALIZED.
		/// </summary>
		private enum ParentHostState: int
		{
			PARENT_HOST_UNINITIALIZED = 0,
			PARENT_HOST_FOUND = 1,
			PARENT_HOST_UNDEFINED = 2,
			PARENT_HOST_NOT_FOUND = 3
		}

		private ParentHostState _parent_host_state = ParentHostState.PARENT_HOST_UNINITIALIZED;
		/// <summary>
		/// The host is held weakly, so a FOUND state can still find a collected target. The getter
		/// then falls through and looks the host up again.
		/// </summary>
		private WeakReference _parent_host = null;

		/// <summary>
		/// Cached result of getNewestComponent; Reset clears it.
		/// </summary>
		private ComponentDomain _lastest = null;
		/// <summary>
		/// Cached additionToString text. It embeds assigned-user data and stays as it is until
		/// Reset clears it.
		/// </summary>
		private string _addition = null;

		#region Properties
		[Browsable(true)]
		[Category("Системные")]
		[DisplayName("Хост родителя")]
		public virtual Host ParentHost
		{
			get
			{
				if (_parent_host_state == ParentHostState.PARENT_HOST_UNDEFINED ||
					_parent_host_state == ParentHostState.PARENT_HOST_NOT_FOUND)
				{
					// Родительский хост не определен или не найден
					return null;
				}

				Host ph;
				// In FOUND state the weak reference is tried first. If its target is gone, the
				// lookup below runs again and refreshes the cache.
				if (_parent_host_state == ParentHostState.PARENT_HOST_FOUND)
				{
					//Получение родительского хоста из кэша
					ph = _parent_host == null ? null : _parent_host.Target as Host;
					if (ph != null)
					{
						//Родительский хост успешно получен из кэша
						return ph;
					}
				}

				// Without a server object the id can never be read, so the state becomes UNDEFINED
				// rather than NOT_FOUND.
				if (this.RemoteDomain == null)
				{
					// Нет соответствующего объекта домена на сервере
					_parent_host_state = ParentHostState.PARENT_HOST_UNDEFINED;
					return null;
				}

				//Поиск идентификатора родительского хоста на сервере
				string pid = this.RemoteDomain.ParentHost;
				if (string.IsNullOrEmpty(pid))
				{
					// На сервере ID родительского хоста домена не определено
					_parent_host_state = ParentHostState.PARENT_HOST_UNDEFINED;
					return null;
				}

				//Поиск родительского хоста в конфигурациях
				ph = Connection.FindHost(pid);
				if (ph == null)
				{
					// В конфигурациях не найден родительский хост с заданным ID
					_parent_host_state = ParentHostState.PARENT_HOST_NOT_FOUND;
					return null;
				}

				//Родительский хост успешно найден в конфигурациях.
				_parent_host = new WeakReference(ph);
				_parent_host_state = ParentHostState.PARENT_HOST_FOUND;
				return ph;
			}
			set
			{
				// The attribute is written first. Reset then drops the cached host so the next
				// read resolves the new id, and FireOnChange notifies listeners last. A null value
				// throws at value.Id before anything is written.
				SetAttrValue("ParentHost", value.Id);
				Reset();
				FireOnChange();
			}
		}

		public override Item Parent
		{
			get
			{
				// With a parent host, the parent is the same-id domain in that host's domain tree.
				// Otherwise it is the domain of the class's parent class. The second ParentHost
				// read is served from the cache.
				if(ParentHost != null)
					return ParentHost.Domain.FindDomain(Id);
				if(Class != null && Class.Parent != null)
					return Class.Parent.Domain;
				return null;
			}
		}

		public ComponentDomain Lastest
		{
			get
			{
				// Resolved once and kept until Reset. The result is this domain unless the
				// original has items that are missing here.
				return _lastest ?? (_lastest = getNewestComponent());
			}
		}

		public override int ImageIndex
		{
            get
            {
                // Any resolvable parent switches the icon to index 20 instead of the base icon.
                if (Parent != null)
                    return 20;
                return base.ImageIndex;
            }
		}

		public override string ContextId
		{
			get
			{
				// Built once from the base context id, ".d-" and ContextName, e.g. "X" and "Y"
				// give "X.d-Y".
				if(_context_id==null)
					_context_id = Base.ContextId + ".d-" + ContextName;
				return _context_id;
			}
		}
		#endregion

		#region Методы
		public ComponentDomain(talriZa.QUALENIXDomain d, Item own) : base(d, own)
		{
		}

		/// <summary>
		/// Copies this domain into dest on the server. When inheritRecursivity is set, it also
		/// copies every subdomain and every class except ClassView instances into the new domain.
		/// Returns null for a null dest. Throws ExistException if dest already holds this Id, and
		/// QualenixException when XML is empty, creation fails or validation fails. Returns the new
		/// domain early if a progress step returns false.
		/// </summary>
		public ComponentDomain InheritToEx(Domain dest, bool inheritRecursivity)
		{
			if (dest == null)
				return null;

			if (dest.Domains.ContainsId(Id))
				throw new ExistException(dest, this);

			QUALENIXDomain d;
			if (string.IsNullOrEmpty(XML))
				throw new QualenixException("Ошибка в получении XML домена", this);

			using (var doc = new qualenix.xmlDocument())
			{
				// With a parsed Root, only the element name and the ClassId, Name, Label, Author,
				// Type and ParentHost attributes are kept, so child items are not sent in the
				// create call.
				string query = (Root != null)
                                   ? Root.XQuery("element { ./name() } { ./(@ClassId, @Name, @Label, @Author, @Type, @ParentHost)}")
                                   :
                                       XML;
				doc.LoadXML(query);
				if (doc.Root != null)
				{
					// ставим домен-родитель только в том случае, если он не задан
					if(string.IsNullOrWhiteSpace(doc.Root.GetAttribute("ParentHost")))
						doc.Root.SetAttribute("ParentHost", this.Host.Id);
					d = dest.RemoteDomain.CreateDomain(doc.XML);
				}
				else
					d = dest.RemoteDomain.CreateDomain(XML);
			}

			if (d == null)
				throw new QualenixException("Невозможно создать домен");
			if (!d.Validate)
				throw new QualenixException(d.error, dest);

			//Check exist inherited Domain
			ComponentDomain nd = dest.Domains.getItem(d.FullId) as ComponentDomain;
			// If dest's cached list lacks the new domain, dest is reset and searched again so the
			// newly created item is loaded.
			if (nd == null)
			{
				dest.Reset();
				nd = dest.FindDomain(d.FullId) as ComponentDomain;
			}

			if (nd != null)
			{
				dest.Reset();
				if (inheritRecursivity)
				{
					using (Progress progr = new Progress(Domains.Count, "Inherit domains from " + DisplayLabel))
					{
						foreach (Domain d1 in Domains)
						{
							if (!progr.Step(d1))
								return nd;
							d1.InheritTo(nd);
						}
					}
					using (Progress progr = new Progress(Classes.Count, "Inherit classes form" + DisplayLabel))
					{
						foreach (Class c1 in Classes)
						{
							// ClassView instances are skipped before the progress step is taken.
							if (c1 is ixreTra.Views.ClassView)
								continue;
							if (!progr.Step(c1))
								return nd;
							c1.InheritTo(nd);
						}
					}
				}
				// Fired only when the copy was found. An early return on a false Step skips it.
				dest.FireOnChange();
			}

			return nd;
		}

		/// <summary>
		/// Always recursive. A dest that is not a Domain becomes null, and the call returns null.
		/// </summary>
		public override StructureItem InheritTo(StructureItem dest)
		{
			return InheritToEx(dest as Domain, true);
		}

		public override void Reset()
		{
			Reset(ResetDepth.Self, ResetGoal.All);
		}
		public override void Reset(ResetDepth depth, ResetGoal goal)
		{
			Reset(goal);
			base.Reset(depth, goal);
		}
		/// <summary>
		/// Ignores goal: every call clears all four caches.
		/// </summary>
		private void Reset(ResetGoal goal)
		{
			_lastest = null;
			_addition = null;

			_parent_host_state = ParentHostState.PARENT_HOST_UNINITIALIZED;
			_parent_host = null;

		}

		/// <summary>
		/// Depth-first collection of the subdomains and classes below node into result, which is
		/// also returned. Only ComponentDomain and Class entries are added and descended into, each
		/// before its own children.
		/// </summary>
		static ItemList getAllSubitems(StructureItem node, ItemList result)
		{
			if (node == null)
				return result;

			ItemList nodes = new ItemList();
			nodes.AddRange(node.Domains);
			nodes.AddRange(node.Classes);

            foreach (Item t in nodes)
			{
				if (t is ComponentDomain || t is Class)
				{
					result.Add(t);
					getAllSubitems(t as StructureItem, result);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the ComponentDomain and Class entries under original whose Id matches nothing
		/// under current, found by a linear scan for each entry. Example: original holds A and B,
		/// current holds A only, so the result is B.
		/// </summary>
		static ItemList getMissingItems(ComponentDomain original, ComponentDomain current)
		{
			ItemList result = new ItemList();

			ItemList currentSubitems = getAllSubitems(current, new ItemList());
			ItemList originalSubitems = getAllSubitems(original, new ItemList());

			foreach (Item si in originalSubitems)
			{
				if ((si is ComponentDomain) || (si is Class))
				{
					bool found = false;
					foreach (Item csi in currentSubitems)
					{
						if (csi.Id.Equals(si.Id))
						{
							found = true;
							break;
						}
					}
					if (!found)
						result.Add(si);
				}
			}

			return result;
		}

		ItemList getMissingItems(ComponentDomain original)
		{
			return getMissingItems(original, this);
		}

		/// <summary>
		/// Searches the parent host's configuration for D elements whose i attribute equals Id.
		/// Returns the first match that is a ComponentDomain in the root part, or null when there
		/// is no parent host or no such match.
		/// </summary>
		ComponentDomain getOriginalComponent()
		{
			Host ph = ParentHost;
			if (ph == null)
				return null;

			foreach (StructureItem si in ph.FindConfigItems("//D[@i='" + Id + "']"))
			{
				if ((si.Part.ItemType == ItemType.RootPart) && (si is ComponentDomain))
					return si as ComponentDomain;
			}

			return null;
		}

		/// <summary>
		/// Keeps this domain when there is no original or nothing from the original is missing
		/// here. Otherwise returns the original, which has at least one subdomain or class this
		/// copy lacks.
		/// </summary>
		ComponentDomain getNewestComponent()
		{
			ComponentDomain originalComponent = getOriginalComponent();
			if (originalComponent == null)
				return this;

			if (getMissingItems(originalComponent).Count == 0)
				return this;

			return originalComponent;
		}

		int assignedCount()
		{
			// The remote user list is disposed after counting.
			using (QUALENIXItemList users = RemoteItem.GetUsers(QUALENIXItem.UsersTypes.Assigned))
			{
				return Enumerable.Count(users);
			}
		}

		protected override string additionToString()
		{
			if (_addition == null)
			{
				// User detail is added only for admin access in Work core mode. Otherwise the base
				// text is cached unchanged.
				if (AccessLevel == AccessLevel.Admin && Connection.CoreMode == CoreMode.Work)
				{
					StringBuilder sb = new StringBuilder(base.additionToString());
					int count = assignedCount();
					if (count > 0)
					{
                        // One user shows that user's label, e.g. base text + " (Label)". More
                        // users show the count, e.g. " (3 польз.)".
                        if (count == 1)
                        {
                            ItemList users = GetUsers(QUALENIXItem.UsersTypes.Assigned);
                            sb.Append(" (");
                            sb.Append(users[0].Label);
                            sb.Append(')');
                        }
                        else
                        {
						    sb.Append(" (");
						    sb.Append(count);
						    sb.Append(" польз.)");
                        }
					}

					_addition = sb.ToString();

				}
				else
				{
					_addition = base.additionToString();
				}
			}

			return _addition;
		}
		#endregion
	}
}
