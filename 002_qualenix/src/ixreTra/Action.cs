/*
 * Base for operations applied to a list of source items and an optional destination item, such as
 * dragging, linking, moving or removing. Subclasses narrow what is allowed by overriding ItemType
 * masks. IsValid combines these masks with bitwise tests on each source and on its owner, domain,
 * storage and part. Childs finds derived action classes by reflection, so a general action counts
 * as valid when any more specific one is. Callers check IsValid, then call Run with an optional
 * confirmation delegate, and Dispose releases the source list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Globalization;
using qualenix;

namespace ixreTra
{
	public abstract class Action : IDisposable
	{
		protected Item _destination = null;
		public string Description
		{
			get
			{
				// After Dispose the source list is null, so only the action's own text is
				// returned.
				if (_sources == null)
					return Text;
				return Text + " " + _sources.Description;
			}
		}
		protected virtual string Text { get {return "Действие";} }
		public Item Destination {
			get { return _destination; }
		}

		public virtual int ImageIndex { get { return qualenix.Images.getIndex(qualenix.Icons.None); } }

        private Action[] _childs = null;

        /// <summary>
        /// Built once and then cached. Every type in this assembly that derives from the runtime
        /// type of this instance is constructed with the current sources and destination as
        /// arguments. Later changes to Sources do not refresh the cache; only Dispose clears it.
        /// </summary>
        public Action[] Childs
        {
            get {
                if (_childs == null) {
                    List<Action> cs = new List<Action>();
                    foreach (Type t in  typeof(Action).Assembly.GetTypes().Where(type => type.IsSubclassOf(GetType())).ToArray())
                        cs.Add(t.Assembly.CreateInstance(t.ToString(), true, BindingFlags.CreateInstance, null, 
                            new object[] { _sources, _destination }, CultureInfo.CurrentCulture, null) as Action);
                    _childs = cs.ToArray();
                }
                return _childs;
            }
        }

        public virtual ItemType DestinationCompatibleTypes { get { return ItemType.Item; } }

        protected virtual ItemType SourceCompatibleTypes { get { return ItemType.Item; } }
		
		public bool IsValid
		{
			get
			{
				// An action that has subclasses is valid if any of them is, and its own per-source
				// checks are skipped.
				if (Childs.Length > 0)
				{
					foreach (Action a in Childs)
						if (a.IsValid) return true;
					return false;
				}
				else
					if (_sources != null)
					{
						// The checks run in this order, and the first failure rejects the whole
						// action. A source equal to the destination, or owned by it, is rejected.
						foreach (Item s in _sources)
						{
							if (s == Destination)
								return false;
							// DestinationCompatibleTypes is the set of source kinds the
							// destination accepts, so it is the source that is tested here.
							if (!IsValidDestination(s))
								return false;
							if (!IsValidSource(s))
								return false;
							if (!IsValidOwner(s))
								return false;
							// A virtual source that passes the type and owner checks makes the
							// action valid at once. Later sources and the domain, storage and part
							// checks are not examined.
							if (s.IsVirtual)
								return true;
							if (!IsValidDomain(s))
								return false;
							if (!IsValidStorage(s))
								return false;
							if (!IsValidSourcePart(s))
								return false;
							if (!IsValidDestinationPart(Destination))
								return false;
							if (s.Owner == Destination)
								return false;
						}
						// An empty source list also ends up here and is valid.
						return true;
					}
				return true;
			}
		}

		public ItemList Sources
		{
			get { return _sources; }
			set { _sources = value; }
		}
		protected ItemList _sources = new ItemList();

        public Action()
        {
            ;
        }
		/// <summary>
		/// The source is appended to the list even when it is null.
		/// </summary>
		public Action(Item source, Item to)
		{
			_sources.Add(source);
			_destination = to;
		}

		public override string ToString()
		{
			return Text;
		}

        protected virtual ItemType SourceOwnerCompatibleType(Item src_owner) { return ItemType.All; }
        protected virtual ItemType SourceDomainCompatibleType(Item src_domaion) { return ItemType.Item; }
        /// <summary>
        /// Kinds of base storage a source may live in; sharing any single bit with the base's kind
        /// is enough.
        /// </summary>
        protected virtual ItemType SourceStorageCompatibleType(Item src_storage) 
        {
            return ItemType.Connection | ItemType.Host | ItemType.OnlyClassView |
                ItemType.DomainView | ItemType.Developer | ItemType.Dir | ItemType.Field | 
                ItemType.Module | ItemType.Solution | ItemType.Config | ItemType.RootPart | 
                ItemType.Organization | ItemType.DomainUser | ItemType.WorkPart | ItemType.DevPart |
                ItemType.SysPart | ItemType.ArcPart | ItemType.Class | ItemType.Executable;
        }
        protected virtual ItemType SourcePartCompatibleType(Item src_part) { return ItemType.Item; }
        protected virtual ItemType DestinationPartCompatibleType(Item dst_part) { return ItemType.Item; }
		
		/// <summary>
		/// The delegate acts as a confirmation: returning false cancels the action, and with no
		/// delegate the action runs directly.
		/// </summary>
		public void Run(ActionDialogMethod dialog)
		{
			if (dialog == null || dialog(this))
				Run();
		}
		
		/// <summary>
		/// Actions without a process of their own throw here, so each concrete action must override
		/// Run.
		/// </summary>
		public virtual void Run()
		{
			throw new Exception("Для действия '" + Text + "' не найден метод процесса");
		}
		
		protected virtual  bool IsValidSourcePart(Item source)
		{
			if (source != null && source.Part != null)
				return (source.Part.ItemType & SourcePartCompatibleType(source)) != 0;
			return false;
		}
		protected virtual bool IsValidDestinationPart(Item destination)
		{
			if (destination != null && destination.Part != null)
				return (destination.Part.ItemType & DestinationPartCompatibleType(destination)) != 0;
			return false;
		}
		protected virtual bool IsValidStorage(Item source)
		{
			if (source != null && source.Base != null)
				return (source.Base.ItemType & SourceStorageCompatibleType(source)) != 0;
			return false;
		}
		protected virtual bool IsValidDomain(Item source)
		{
			if (source != null && source.Domain != null)
				return (source.Domain.ItemType & SourceDomainCompatibleType(source)) != 0;
			return false;
		}
		/// <summary>
		/// The owner's kind is tested against the storage mask, and the source's kind against the
		/// mask the subclass allows for that owner; both tests must share a bit.
		/// </summary>
		protected virtual bool IsValidOwner(Item source)
		{
			if (source != null && source.Owner != null)
				return (source.Owner.ItemType & SourceStorageCompatibleType(source)) != 0 &&
					(source.ItemType & SourceOwnerCompatibleType(source.Owner)) != 0;
			return false;
		}

		protected virtual bool IsValidSource(Item source)
		{
			if (source == null)
				return false;
			return (source.ItemType & SourceCompatibleTypes) != 0;
		}
		protected virtual bool IsValidDestination(Item source)
		{
			if (source == null)
				return false;
			return (DestinationCompatibleTypes & source.ItemType) != 0;
		}
		
		public virtual string Hint{get	{return "Выполнить действие";}}
		
		/// <summary>
		/// Children are dropped without being disposed. The source list is disposed and set to
		/// null, which makes Description fall back to Text.
		/// </summary>
		public void Dispose()
		{
			_childs = null;
			if (_sources != null)
			{
				_sources.Dispose();
				_sources = null;
			}
		}
	}
}
