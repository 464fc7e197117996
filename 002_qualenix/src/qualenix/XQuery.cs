/*
 * A named XQuery attached to a class or to another query. It is read from an XQ element or built
 * in code as a system query. Text and type are cached from the element's XQ and Type attributes.
 * Childs combines the parent query's subqueries with the element's own XQ children. GetIndex goes
 * up through an owning query before asking the class for the index built from Name, pack and query
 * text.
 */
using System;
using System.Collections.Generic;
using talriZa;

namespace qualenix
{
	public sealed class XQuery: ClassItem
	{
		#region Поля
		string _xq;
		/// <summary>
		/// None marks the type as not yet read; the getter then loads Type from the element.
		/// </summary>
		private XQMode _xq_type = XQMode.None;
        public bool IsSystem = false;
		#endregion

		#region Свойства
		public override ItemType ItemType
		{
			get
			{
				return qualenix.ItemType.XQuery;
			}
		}
		public override xmlElement Root
		{
			get
			{
				// Returns only the element given to the constructor, without any lookup.
				return _root;
			}
		}
		public override int ImageIndex
		{
			get
			{
                // Composite icon: the query icon, plus a gear for Union or a table for Cascade. A
                // key is added for system queries and a blend mark when the query has a parent.
                var icons = new List<Icons>();
                icons.Add(Icons.XQuery);
                switch (XQType)
                {
                    case XQMode.Union:
                        icons.Add(Icons.SmallGear);
                        break;
                    case XQMode.Cascade:
                        icons.Add(Icons.SmallTable);
                        break;
                }
                if (IsSystem) icons.Add(Icons.Key);
                if (Parent != null) icons.Add(Icons.filter_Blend);
                return Images.GetImageIndex(icons.ToArray());
			}
		}
		protected override string SectName
		{
			get
			{
				return "XQUERY";
			}
		}
		protected override string RootName
		{
			get
			{
				return "XQ";
			}
		}

		[System.ComponentModel.DisplayName("XQuery")]
        [System.ComponentModel.Editor("qualenix.AttributeEditors.ExpressionEditor, qualenixLib", typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Main")]
		public string XQ
		{
			get
			{
				// An empty cached text is read again from the XQ attribute on every get.
				if(string.IsNullOrEmpty(_xq))
					_xq = GetAttrValue("XQ");
				return _xq;
			}
			set
			{
				// The cache is dropped after the write so the next get reads the attribute again.
				SetAttrValue("XQ", value);
				_xq = null;
			}
		}
		[System.ComponentModel.DisplayName("Тип"), System.ComponentModel.DefaultValue(XQMode.Standart), System.ComponentModel.Category("Main")]
		public XQMode XQType
		{
			get
			{
				if(_xq_type == XQMode.None)
					_xq_type = (XQMode)GetEnumAttrValue("Type", typeof(XQMode));
				return _xq_type;
			}
			set
			{
				SetAttrValue("Type", value);
				_xq_type = XQMode.None;
			}
		}
		[System.ComponentModel.Browsable(false)]
		public override ItemList Childs
		{
			get
			{
				if(_childs == null)
				{
					// Names are unique, and the parent's subqueries are added first. An own XQ
					// child with an inherited name is therefore not added.
					_childs = new ItemList(UniqueType.Name);

					// "наследуем" подзапросы родительского запроса
					XQuery pxq = Parent as XQuery;
					if(pxq != null)
					{
						// Each inherited subquery is wrapped in a new XQuery with the original as
						// parent and this query as owner.
						foreach(XQuery xq in pxq.Childs)
							if(!_childs.ContainsKey(xq.Name))
								_childs.Add(new XQuery(xq, this));
					}

					// добавляем подзапросы текущего запроса (если есть)
					if(Root != null)
						foreach(xmlElement el in Root.SelectNodes("XQ"))
							if(!_childs.ContainsKey(el.GetAttribute("Name")))
								_childs.Add(new XQuery(el, this));
				}
				return _childs;
			}
		}
		public override string FullPath
		{
			get
			{
				return Owner.FullPath + "/" + Types.getPrefix(this) + ":" + Id;
			}
		}

		#endregion
		#region Методы
		/// <summary>
		/// System query: named after the mode, with text given in code and no element.
		/// </summary>
		public XQuery(XQMode mode, Item owner, string xq)
		{
			_name = mode.ToString();
			_xq_type = mode;
			_owner = owner;
			_xq = xq;
            IsSystem = true;
		}
		public XQuery(xmlElement root, Item owner)
		{
			_owner = owner;
			_root = root;
		}
		public XQuery(XQuery parent, Item owner)
		{
			_owner = owner;
			_parent = parent;
			_name = parent.Name;
		}
		public override void Reset()
		{
			Reset(ResetDepth.Self, ResetGoal.All);
		}
		public override void Reset(ResetDepth depth, ResetGoal goal)
		{
			Reset(goal);
			switch(depth)
			{
				case ResetDepth.Childs:
					// Iterates a new list built from Childs.
					foreach(Item i in new ItemList(Childs))
						i.Reset(ResetDepth.Self, goal);
					break;
				case ResetDepth.AllChilds:
					foreach(Item i in new ItemList(Childs))
						i.Reset(depth, goal);
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Clears none of this class's fields, so the cached text and type survive a reset.
		/// </summary>
		private void Reset(ResetGoal goal)
		{
		}
		public override bool Remove()
		{
			if(Root == null)
				return false;
			// Removal runs inside an UpdateObject scope on the class. The result is false only
			// when there is no element.
			using(new UpdateObject(this.Class))
				Root.Remove();
			return true;
		}
		public XQuery CreateXQuery(string name)
		{
			try
			{
				// An empty name returns null. The name is corrected first. A taken name throws,
				// and the catch shows the error and returns null.
				if(string.IsNullOrEmpty(name))
					return null;
				name = Utils.CorrectFileName(name);
				if(Childs.ContainsKey(name))
					throw new Exception("Запрос с таким именем уже есть!");
				if(Root == null)
					CreateRoot();
				// Forces a named XQ child under the root and wraps it. The result is also kept in
				// NewSubItem.
				NewSubItem = new XQuery(Root.ForceNamedElement("XQ", name), this);
				FireOnChange();
				return NewSubItem as XQuery;
			}
			catch(Exception ex)
			{
				showException(ex);
				return null;
			}
		}
		public Index GetIndex()
		{
			return GetIndex("*");
		}
		
		public Index GetIndex(string pack, string user_mask)
		{
			try
			{
				// если это подзапрос (т.е. имя запроса = имя типа запроса), ищем родительский запрос
				XQuery xq = Owner as XQuery;
				// A subquery narrows its owner query's index by this type, name, pack and text. A
				// top-level query asks the class directly and passes the user mask, which
				// subqueries do not use.
				if(xq != null)	// если содержит родительский запрос
				{
					Index i = xq.GetIndex();
					if(i == null)
						return null;
					return i.GetIndex(XQType, Name, pack, XQ);
				}
				return this.Class.GetIndex(Name, pack, XQ, user_mask);
			}
			catch(Exception ex)
			{
				showException(ex);
				return null;
			}
		}
		public Index GetIndex(string pack)
		{
			return GetIndex(pack, string.Empty);
		}
		#endregion
	}
}
