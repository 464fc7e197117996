/*
 * A ComponentDomain shown as a configuration: it sorts at -70, uses the config icon and dark green
 * text, and reports the Config item type.
 */
namespace qualenix
{
	public class DomainConfiguration : ComponentDomain
	{
		public DomainConfiguration(talriZa.QUALENIXDomain d, Item own) : base(d, own) 
		{ }
		[System.ComponentModel.Browsable(false)]
		public override int SortIndex { get { return -70; } }
		public override qualenix.ItemType ItemType
		{
			get { return qualenix.ItemType.Config; }
		}
		public override int ImageIndex
		{
			get { return Images.GetImageIndex(Icons.Config); }
		}
		public override System.Drawing.Color ForeColor
		{
			get { return System.Drawing.Color.DarkGreen; ; }
		}
		public override string Category
		{
			get {
				// Computed once: empty inside a work part, otherwise "Конфигурации". A value
				// already in _category is returned as it is.
				if(_category == null)
					_category = (this.Part.ItemType == qualenix.ItemType.WorkPart) ?
						string.Empty : "Конфигурации";
				return _category; }
			set {
				base.Category = value;
			}
		}
		public override string TypeLabel
		{
			get
			{
				return "Домен-конфигурация";
			}
		}
	}
}
