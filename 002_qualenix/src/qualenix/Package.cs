/*
 * One group of a class's objects, named by its group key. Label turns the key into display text
 * through each of the class's Pack rules. Objects loads the group's objects on first use from the
 * class's grid index for that name. Both results are cached; Reset with goal All or Dispose drops
 * the object list.
 */
using System;
using talriZa;

namespace qualenix
{
	public class Package: Item
	{
		ItemList _objects;
		#region Properties
		public override string Label
		{
			get
			{
				// если не определена пользовательская метка, то создаём сами
				if(_label == null)
				{
					string str = Name;
					// The name "pack" is labeled "Все". Any other name starts as the raw key, and
					// each rule may append a converted part after ";".
					if(Name != "pack")
					{
						foreach(Pack p in this.Class.Packets)
						{
							string pack = string.Empty;
							switch(p.PackMode)
							{
								case PackMode.Day:
									pack = Utils.StringDateToDay(Name);
									break;
								case PackMode.Month:
									pack = Utils.StringDateToMonth(Name);
									break;
								case PackMode.Quart:
									pack = Utils.StringDateToQuart(Name);
									break;
								case PackMode.Year:
									pack = Utils.StringDateToYear(Name);
									break;
								case PackMode.Alpha:
									if(str != null && str.Length > 0)
										pack = str.ToUpper();
									break;
								// NotUse skips the rule. Field, Concat and any other mode leave
								// pack empty, so they add nothing.
								case PackMode.NotUse:
									continue;
							}
							// A converted part equal to the whole label so far is not appended.
							if(pack != null && pack.Length > 0 && pack != str)
							{
								if(str != null && str.Length > 0)
									str += ";";
								str += pack;
							}
						}
					}
					else str = "Все";
					_label = str;
				}
				return _label;
			}
			set
			{
				base.Label = value;
			}
		}
		public override string FullId
		{
			get
			{
				// Owner FullId + "/P:" + Name; Id is the bare name.
				return Owner.FullId+"/P:"+Name;
			}
		}
		public override string Id
		{
			get
			{
				return Name;
			}
		}
		public ItemList Objects
		{
			get
			{
				if(_objects == null)
				{
					_objects = new ItemList();
					// A missing index or index root leaves an empty cached list, which is not
					// retried until Reset.
					Index i = this.Class.GetIndex(XQMode.Grid, Name);
					if(i == null || i.Root == null) return _objects;
					foreach(xmlElement el in i.Root.ChildNodes)
						_objects.Add(new Object(el, this.Class));
				}
				return _objects;
			}
		}
		public override Class Class
		{
			get
			{
				return Owner as Class;
			}
		}
		public override int ImageIndex
		{
			get
			{
				return Images.GetImageIndex(Icons.Pack);
			}
		}
		#endregion

		#region Class's methods

		public Package(string name, Class owner)
		{
			_owner = owner;
			_name = name;
		}
		public override void Reset()
		{
			Reset(ResetDepth.Self, ResetGoal.All);
		}
		public override void Reset(ResetDepth depth, ResetGoal goal)
		{
			// Goal All has just cleared the list, so the children reset below are loaded again
			// through Objects.
			Reset(goal);
			switch (depth)
			{
				case ResetDepth.Childs:
					foreach (Object o in Objects)
						o.Reset(ResetDepth.Self, goal);
					break;
				case ResetDepth.AllChilds:
					foreach (Object o in Objects)
						o.Reset(depth, goal);
					break;
				default:
					break;
			}
		}
		private void Reset(ResetGoal goal)
		{
			if (goal == ResetGoal.All)
			{
				_objects = null;
			}
		}
		public override void Dispose()
		{
			if(_objects != null)
			{
				_objects.Dispose();
				_objects = null;
			}
			base.Dispose();
		}
		#endregion
	}
}
