/*
 * One grouping rule of a class: a field plus a PackMode that turns each field value into a group
 * key. Its settings live as attributes of a Pack element under the class root. A Pack can be built
 * from that element or parsed back from a generated XQuery string. UpdateClass joins the XQ of
 * every Pack element into the class's Pack attribute, and does nothing while lock_update is set.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;

namespace qualenix {

	public class Pack: PropertyItem {

		#region Поля
		bool _deleted;
		bool _hide;
		string _field;
		string _name;
		PackMode _packMode;
		/// <summary>
		/// While true, UpdateClass returns at once. It starts true, and every constructor sets it
		/// false at its end.
		/// </summary>
		private bool lock_update = true;
		#endregion

		#region Свойства
		[Browsable(false)]
		public bool Deleted {
			get { return _deleted; }
			set { _deleted = value; }
		}

		[Browsable(false)]
		public string Name
		{
			get {
				if(_root != null)
					return GetAttrValue("Name");
				else return string.Empty;
			}
			set {
				_name = value;
			}
		}

		[DisplayName("Поле или выражение")]
		[Description("Поле или выражение для формирования пакетов")]
		[DefaultValue("")]
		[Editor("qualenix.AttributeEditors.SelectField, qualenixLib", typeof(UITypeEditor))]
		public string Field
		{
			get {
				return _field;
			}
			set {
				_field=value;
			}
		}
		[DisplayName("Скрыть")]
		[DefaultValue(false)]
		public bool Hide
		{
			get {
				return _hide;
			}
			set {
				_hide=value;
			}
		}
		[Browsable(false)]
		public bool IsDate
		{
			get {
				// True only for the calendar modes Day, Month, Quart and Year.
				switch(this.PackMode)
				{
					case PackMode.Day:
					case PackMode.Month:
					case PackMode.Quart:
					case PackMode.Year:
						return true;
                    default:
                        return false;
				}
			}
		}

		[DisplayName("Вид пакетов")]
		public PackMode PackMode
		{
			get {
				return _packMode;
			}
			set {
				_packMode=value;
			}
		}
		[Browsable(false)]
		public string XQ
		{
			get {
				// Binds the field to $f and the mode's expression to a variable named after the
				// mode. Example: Field @Date with Month gives "let $f := @Date let $Month :=
				// substring($f, 1 , 7) return $Month".
				return "let $f := " + this.Field + " let $" + this.PackMode.ToString() + " := " + this.Expression + " return $" + this.PackMode.ToString();
			}
		}
		[Browsable(false)]
		public string Expression
		{
			get
			{
				// Takes a prefix of the value: 10 characters for a day, 7 for a month, 4 for a
				// year and 1 for the first letter. Quart formats the date as year and quarter.
				// NotUse and any other mode give an empty string.
				switch(this.PackMode)
				{
					case PackMode.Day: return "substring($f, 1 , 10)";
					case PackMode.Month: return "substring($f, 1 , 7)";
					case PackMode.Quart: return "format-dateTime(substring($f,1,10), 'yyyy-\"Q\"q')";
					case PackMode.Year: return "substring($f, 1 , 4)";
					case PackMode.Alpha: return "substring($f, 1 , 1)";
					case PackMode.Field: return "$f";
					case PackMode.Concat: return "concat(($f), '')";
					default: return string.Empty;
				}
			}
		}
		[Browsable(false)]
		public int Tag {
			get; set;
		}
		#endregion
		#region Переопределения
		public override string ToString()
		{
			string info = string.Empty;
			switch(this.PackMode)
			{
				case PackMode.NotUse: info = "Не настроено"; break;
				case PackMode.Day: info = "По дням"; break;
				case PackMode.Month: info = "По месяцам"; break;
				case PackMode.Quart: info = "По кварталам"; break;
				case PackMode.Year: info = "По годам"; break;
				case PackMode.Alpha: info = "По алфавиту"; break;
				case PackMode.Field: info = "По полю: '" + this.Field + "'"; break;
				case PackMode.Concat: info = "По выражению: " + this.Expression; break;
			}
			// The field is appended in brackets for every mode, e.g. Year with @Date gives "По
			// годам [@Date]".
			info += " [" + this.Field + "]";
			return info;
		}
		protected override xmlElement ForceRoot
		{
			get { return base.ForceRoot; }
		}
		protected override string ElementName
		{
			get
			{
				return "Pack";
			}
		}
		#endregion

		#region Методы

		/// <summary>
		/// Shallow copy: the clone shares the same root element and context item.
		/// </summary>
		public Pack Clone()
		{
			return MemberwiseClone() as Pack;
		}
		public Pack()
		{
			lock_update = false;
		}

		/// <summary>
		/// Root is assigned first because the PackMode read goes through it.
		/// </summary>
		public Pack(Class cls, xmlElement el):base(cls)
		{
			Root = el;
			Field = el.GetAttribute("Field");
			Hide = el.GetBool("Hide");
			PackMode = (PackMode)GetEnumAttrValue("PackMode", typeof(PackMode));
			lock_update = false;
		}
		public Pack(Class cls, string s):base(cls)
		{
			ContextItem = cls;
			lock_update = true;
			// Checks run in order and the first match wins. Alpha comes after Day because ", 1 ,
			// 1" also matches inside ", 1 , 10". Anything unmatched becomes Field.
			if(s.Contains("$Quart") || s.Contains("'yyyy-\"Q\"q'"))
				PackMode = PackMode.Quart;
			else if(s.Contains("$Day") || s.Contains(", 1 , 10"))
				PackMode = PackMode.Day;
			else if(s.Contains("$Month") || s.Contains(", 1 , 7"))
				PackMode = PackMode.Month;
			else if(s.Contains("$Year") || s.Contains(", 1 , 4"))
				PackMode = PackMode.Year;
			else if(s.Contains("$Alpha") || s.Contains(", 1 , 1"))
				PackMode = PackMode.Alpha;
			else if(s.Contains("$Concat"))
				PackMode = PackMode.Concat;
			else
				PackMode = PackMode.Field;
			// The field is taken from the first '@' up to a space, comma or ')', e.g.
			// "substring(@Date, 1 , 7)" gives "@Date". Without an '@', Field is not assigned.
			int offs = s.IndexOf('@');
			if(offs >= 0)
			{
				s = s.Substring(offs);
				Field = string.Empty;
				foreach(char c in s.ToCharArray())
				{
					if(c == ' ' || c == ',')
						break;
					else if(c == ')')
						break;
					else Field += c;
				}
			}
			Name = ToString();
			lock_update = false;
		}
		public void Save()
		{
			// All four attributes are written inside one UpdateObject scope on the class.
			using(new UpdateObject(this.Class))
			{
				SetAttrValue("Name", ToString());
				SetAttrValue("PackMode", PackMode);
				SetAttrValue("Field", Field);
				SetAttrValue("Hide", Hide);
			}
		}
        /// <summary>
        /// Stores a ready pack expression directly in the class's Pack attribute. Does nothing
        /// without a class.
        /// </summary>
        public void SaveServerXML(string val)
        {
            Class cls = Class;
            if (cls != null)
            {
                using (new UpdateObject(cls))
                {
                    cls.SetAttrValue("Pack", val);
                }
            }
        }
		public void SaveAttribute()
		{
			SetAttrValue("Name", ToString());
		}
		/// <summary>
		/// For any attribute other than Name, the same text ToString gives is rebuilt from the
		/// current mode and field and assigned to Name before the write.
		/// </summary>
		protected override void SetAttrValue(string p, object value)
		{
			if(p != "Name")
			{
				string info = "";
				switch(this.PackMode)
				{
					case PackMode.NotUse: info = "Не настроено"; break;
					case PackMode.Day: info = "По дням"; break;
					case PackMode.Month: info = "По месяцам"; break;
					case PackMode.Quart: info = "По кварталам"; break;
					case PackMode.Year: info = "По годам"; break;
					case PackMode.Alpha: info = "По алфавиту"; break;
					case PackMode.Field: info = "По полю: '" + this.Field + "'"; break;
					case PackMode.Concat: info = "По выражению: " + this.Expression; break;
				}
				info += " [" + this.Field + "]";
				this.Name = info;
			}
			base.SetAttrValue(p, value);
		}
		internal override void UpdateClass()
		{
			// Skipped while locked, without a class, or while the class's upd_level is above zero.
			if (lock_update || this.Class == null || this.Class.upd_level > 0)
				return;
			string pack = string.Empty;
			// Each Pack element's XQ is joined with ", '#' ,". With more than one packet, the
			// whole is wrapped: two rules give "concat(xq1, '#' ,xq2)".
			foreach(xmlElement el in Class.Root.SelectNodes("Pack"))
			{
				if (pack.Length > 0)
					pack += ", '#' ,";
				using (Pack p = new Pack(this.Class, el))
					pack += p.XQ;
			}
			if (Class.Packets.Count > 1)
				pack = "concat(" + pack + ")";
			// An unchanged result skips the write.
			if (this.Class.Root.GetAttribute("Pack") == pack)
				return;
			using (new UpdateObject(this.Class))
				this.Class.SetAttrValue("Pack", pack);
			// Clears the class's cached packet list after the attribute changes.
			Class._packets = null;
		}
		#endregion
	}
}
