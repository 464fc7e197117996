/*
 * Represents a user workplace domain, a component domain that never acts as root. Its class and
 * child-domain lists are built lazily from views under the root and cached until Reset. Connection
 * mode, owner grouping, hiding and role are stored attributes. For non-admins, visibility requires
 * a work part plus visible links, child domains or classes. The icon combines a part-dependent
 * base image with a host marker, and relative ids are resolved by the base domain or, without one,
 * by the part.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using ixreTra.Properties;
using talriZa;

namespace qualenix {
	/// <summary>
	/// Домен рабочего места пользователя
	/// </summary>
	public class DomainSolution : ComponentDomain {

		// Статические члены
		private ItemList _domains;

		[Browsable(false)]
        public override int SortIndex { get { return -60; } }
		
		[DisplayName("Режим подключения")]
		public ExternalMode ExternalMode {
			get { return (ExternalMode)GetEnumAttrValue("ExternalMode", typeof(ExternalMode)); }
			set { SetAttrValue("ExternalMode", value); }
		}

		[DisplayName("По владельцам")]
		public bool ByOwner {
			get { return GetBoolAttrValue("ByOwner"); }
			set { SetAttrValue("ByOwner", value); }
		}

		[DisplayName("Скрывать")]
		public bool Hide {
			get { return GetBoolAttrValue("Hide"); }
			set { SetAttrValue("Hide", value); }
		}

		public override String TypeLabel { get { return "Домен-рабочее место"; } }
		
		/// <summary>
		/// Class views are created only when both Host and Root exist. Otherwise, or when the
		/// factory returns null, ItemList.Empty is cached so the lookup is not repeated.
		/// </summary>
		public override ItemList Classes {
			get {
				if (_classes == null) {
					if (Host != null && Root != null)
						_classes = ItemFactory.CreateViews(Root, this, ItemType.ClassView);
					if (_classes == null) _classes = ItemList.Empty;
				}
				return _classes;
			}
		}

		/// <summary>
		/// Starts from domain views, or from the base list when Host or Root is missing. It then
		/// replaces that list entirely when the remote domain reports at least one child, wrapping
		/// each remote domain as a storage item. The remote list is disposed after use, and
		/// ItemList.Empty is the last fallback.
		/// </summary>
		public override ItemList Domains {
			get {
				if (_domains == null) {
					// Создана субъектом или системным администратором
					if (Host != null && Root != null)
						_domains = ItemFactory.CreateViews(Root, this, ItemType.DomainView);
					else _domains = base.Domains;

					// Если есть, то видимые домены из корня
					using (QUALENIXItemList domains = RemoteDomain.Domains) {
						if (domains != null && domains.Length > 0)  {
							_domains = new ItemList(UniqueType.FullId);
							foreach (QUALENIXDomain d in domains)
								_domains.Add((Item)ItemFactory.getStorageItem(d));
						}
					}
					if (_domains == null) _domains = ItemList.Empty;
				}
				return _domains;
			}
		}

        /// <summary>
        /// For root-part owners with an admin, the result is "Рабочие места/" plus the admin label.
        /// Admin owners of a different item type get the trimmed Category attribute under "Рабочие
        /// места", or the bare heading when it is blank; admin owners of the same type get an empty
        /// string; everyone else gets the trimmed attribute. The setter ignores values.
        /// </summary>
        public override String Category {
            get {
                if (Owner.ItemType == ItemType.RootPart && Admin != null)
                    return "Рабочие места/" + Admin.Label;

				string cat = GetAttrValue("Category").Trim();
				if (Owner.AccessLevel == AccessLevel.Admin) {
					if (Owner.ItemType != ItemType) {
						if (!string.IsNullOrWhiteSpace(cat))
							return "Рабочие места/"+cat;
						else return "Рабочие места";
					} else return string.Empty;
				} else {
					return cat;
				}
            }
            set {}
        }

		public string Role {
			get { return GetAttrValue("Role"); }
			set { SetAttrValue("Role", value); }
		}

		public override ItemType ItemType { get { return ItemType.Solution; } }

		internal protected override bool RootMode { get { return false; } }

		/// <summary>
		/// Cached after the first build. A class icon wins when set. Otherwise root and developer
		/// parts use the solution icon and other parts the group icon, with a blue top-left mark
		/// when the parent shares this host and a red one when it does not.
		/// </summary>
		public override int ImageIndex {
			get {
				if (_image_index < 0) {

					// Иконка класса
					if (Class.Icon != null) {
						_image_index = Images.GetClassImageIndex(Class);
						return _image_index;
					}

					// Иконка домена
					using (ImageBuilder builder = new ImageBuilder()) {

						// Тип домена
						ItemType type = Part.ItemType;
						if (type == ItemType.RootPart || type == ItemType.DevPart)
							builder.AddImage(Icons.Solution);
						else builder.AddImage(Icons.Group);

						// Проверяем наличие привязки в рабочем поле
						if (Parent != null) {
							// Если процесс запущен в без оболочки - синия звездочка, иначе - красная
							Bitmap bmp = (Host == Parent.Host) ? Resources.InBlue : Resources.InRed;
							builder.AddImage(bmp, JoinImageMode.TopLeft);
						}

						_image_index = Images.GetImageIndex(builder.Image);
					}
				}

				return _image_index;
			}
		}

		public override Color ForeColor { get { return Hide? Color.Gray : Color.DarkBlue; } }

		public override bool IsAccessible { get { return true; } }

		/// <summary>
		/// Non-admins see it only in a work part, and then only when it has visible links and is
		/// not hidden, or when any child domain or class is visible.
		/// </summary>
		public override bool IsVisible {
			get {
				
                if (AccessLevel == AccessLevel.Admin) return true;

				if (Part != null && Part.ItemType == ItemType.WorkPart) {

					// Раз есть видимые документы, то видно и рабочее место
					if (HasVisibleLinks && !Hide) return true;
					
					// Если есть домен/рабочее место с видимыми документами/методами
					foreach (Domain domain in Domains)
						if (domain.IsVisible) return true;

					// Если есть класс с видимыми документами/методами
					foreach (Class cls in Classes)
						if (cls.IsVisible) return true;

				}

                return false;
            }
		}

		// Конструктор домена
		public DomainSolution(QUALENIXDomain d, Item own) : base(d, own) { }

		/// <summary>
		/// Both caches are cleared and disposed under their own locks before the base reset, so the
		/// next Classes or Domains read rebuilds them.
		/// </summary>
		public override void Reset() {
			if (_classes != null)
				lock (_classes) {
					// 1. Очищаем свои списки от подчиненных ресурсов
					_classes.Clear();
					// 2. Удаляем свои списки
					_classes.Dispose(); _classes = null;
				}
			if (_domains != null)
				lock (_domains) {
					// 1. Очищаем свои списки от подчиненных ресурсов
					_domains.Clear();
					// 2. Удаляем свои списки
					_domains.Dispose(); _domains = null;
				}
			base.Reset();
		}

		public override string GetRelativeId(Item item) { return (Base ?? Part).GetRelativeId(item); }

	}

}
