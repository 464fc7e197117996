/*
 * Defines the developer kind of storage domain and its display and access rules: it sorts at -10,
 * is drawn in dark magenta, and is accessible only at admin level.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using talriZa;

namespace qualenix {
	/// <summary>
	/// Домен с функциями разработчика системы
	/// </summary>
	public class DomainDeveloper : StorageDomain {

		[Browsable(false)]
        public override int SortIndex { get { return -10; } }

        public override String TypeLabel { get { return "Домен разработчика"; } }

		public override ItemType ItemType { get { return ItemType.Developer; } }

		/// <summary>
		/// Uses the class icon when one is set. Otherwise it combines the developer and tool icons
		/// when domains of this type exist, and falls back to the developer icon alone.
		/// </summary>
		public override int ImageIndex {
			get {
				if (Class != null && Class.Icon != null) return Class.ImageIndex;
				if (HasDomainsByThisType)
					return Images.GetImageIndex(new Icons[] { Icons.Developer, Icons.Tool });
				return Images.GetImageIndex(Icons.Developer);
			}
		}

		public override Color ForeColor { get { return Color.DarkMagenta; } }

		public override bool IsAccessible { get { return AccessLevel == AccessLevel.Admin; } }

		/// <summary>
		/// Admins always see it. For anyone else it is visible only when at least one child domain
		/// reports itself visible.
		/// </summary>
		public override bool IsVisible {
			get {
				if (AccessLevel == AccessLevel.Admin) return true;
				foreach (Domain d in Domains) if(d.IsVisible) return true;
				return false;
			}
		}

		// Создание домена
		public DomainDeveloper(QUALENIXDomain d, Item own) : base (d, own) { }

	}

}
