/*
 * Represents a top-level storage section whose kind, label and icon are chosen from its fixed Id,
 * with stored values used for other ids. The kind drives most other members. Root and public
 * sections list all descendant domains except the reserved sections, only plain Part sections can
 * be removed, and ContextId is built from the host context and the section's context name. Classes
 * are shown only to admins, and a root section takes its base domain from the host's support host
 * when one exists.
 */
using System;
using System.ComponentModel;
using ixreTra.Properties;
using talriZa;

namespace qualenix {
	/// <summary>
	/// Раздел
	/// </summary>
	public class Part : StorageDomain {

		// Статические члены
		private ItemType _type;

		[Browsable(false)]
		public override bool ShowClasses { get { return (AccessLevel == AccessLevel.Admin); } }

		public override StorageDomain Base { get { return (IsRoot && Host.SupportHost != null) ?
			Host.SupportHost.Domain as StorageDomain : base.Base; } }

		public override ItemList AllDomains {
			get {
				// The XPath selects direct D children whose i attribute is none of five reserved
				// ids, together with all D elements beneath them.
				if (ItemType == ItemType.RootPart || ItemType == ItemType.PublicPart)
					return FindConfigItems("./D[@i != 'WORK' and @i != 'SYSTEM' and @i != 'DEVELOPE' and @i != 'USERS' and @i != 'NET']/descendant-or-self::D");
				else
					return base.AllDomains;
			}
		}

        public override String TypeLabel { get { return "Раздел"; } }

		public override bool CanRemove { get { return ItemType == ItemType.Part; } }

		// Тип
		public override ItemType ItemType {
			get {
				// The fixed id mapping applies only while _type is None, and the mapped kind is
				// returned without being stored. Unknown ids return _type as it is.
				if (_type == ItemType.None) switch (Id) {
					case "WORK": return ItemType.WorkPart;
					case "ROOT": return ItemType.RootPart;
					case "DEVELOPE": return ItemType.DevPart;
					case "ARCHIVE" : return ItemType.ArcPart;
					case "SYSTEM": return ItemType.SysPart;
					case "USERS": return ItemType.UsersPart;
					case "NET": return ItemType.NetPart;
					case "PUBLIC": return ItemType.PublicPart;
					default: break;
				}
				return _type;
			}
		}

		// Определение метки
		public override string Label {
			get {
				// Labels for known ids are cached in _label, and other ids take the remote
				// domain's label. The setter discards values.
				if (string.IsNullOrEmpty(_label))
					switch (Id) {
						case "ROOT": _label = "Общий"; break;
						case "SYSTEM": _label = "Система"; break;
						case "WORK": _label = "Организации"; break;
						case "DEVELOPE": _label = "Разработка"; break;
						case "USERS": _label = "Пользователи"; break;
						case "NET": _label = "Сеть"; break;
						default: _label = RemoteDomain.Label; break;
					}
				return _label;
			}
			set { }
		}

		public override int ImageIndex {
			get {
				if (Class != null && Class.Icon != null) return Class.ImageIndex;
				// A class icon takes precedence and is not cached. Otherwise the icon is chosen by
				// id once and kept in _image_index.
				if (_image_index < 0) switch (Id) {
					case "ROOT": _image_index = Images.GetImageIndex(new[]{ Icons.Earth, Icons.Hand }); break;
					case "SYSTEM": _image_index = Images.GetImageIndex(Icons.System); break;
					case "WORK": _image_index = Images.GetImageIndex(Icons.Organization); break;
					case "DEVELOPE": _image_index = Images.GetImageIndex(Icons.Tools); break;
					case "USERS": _image_index = Images.GetImageIndex(Icons.Users); break;
					case "NET": _image_index = Images.GetImageIndex(Icons.Net); break;
					default: _image_index = Images.GetImageIndex(Icons.Domain); break;
				}
				return _image_index;
			}
		}

		protected internal override ItemList InternalMethods { get { return null; } }

		// Конструктор раздела
		public Part(QUALENIXDomain d, Item own) : base(d, own) { }

		// Отображение в строковом формате
		protected override string additionToString() {
			switch (ItemType) {
				case ItemType.RootPart:
				case ItemType.WorkPart:
				case ItemType.PublicPart:
					return base.additionToString();
				default:
					return String.Empty;
			}
		}

		/// <summary>
		/// This is a bitwise test, so it is true for any kind that shares a bit with RootPart; the
		/// same applies to IsWork and WorkPart.
		/// </summary>
		public bool IsRoot { get { return (ItemType & ItemType.RootPart) != 0; } }

		public bool IsWork { get { return (ItemType & ItemType.WorkPart) != 0; } }

		/// <summary>
		/// Computed once. The work section gets an empty id. Other sections take the host id, add a
		/// dot when it is non-empty, then append "public" for a root section or the lowercased
		/// context name; for example, host "a" with context name "Sales" gives "a.sales".
		/// </summary>
		public override string ContextId {
			get {
				if (_context_id == null) {
					// Для раздела WORK context_id равен ""
					if (IsWork)
						_context_id = string.Empty;
					else {
						// 1. берем ContextId хоста
						_context_id = Host.ContextId;
						// 2. если он не пустой добафляем к нему "."
						if (_context_id.Length > 0) _context_id += ".";
						// 3. добавляем в конец context_name раздела
						string ctx_name = (IsRoot) ? "public" : ContextName.ToLower();
						_context_id += ctx_name;
					}
				}
				return _context_id;
			}
		}

	}
}
