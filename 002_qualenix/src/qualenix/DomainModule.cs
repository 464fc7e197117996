/*
 * Describes a module domain, a component domain that never acts as root, whose icon, category and
 * version are computed lazily and cached in base-class fields. The icon shows whether the module
 * shares its host with its parent. For root-part owners, the category places modules under the
 * administrator's label. ToString appends the smallest positive binary version among the module's
 * classes, or the parent module's version when none is found.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using talriZa;
using ixreTra.Properties;

namespace qualenix {
	/// <summary>
	/// Домен с функциями модулей
	/// </summary>
	public class DomainModule : ComponentDomain {

		[Browsable(false)]
        public override int SortIndex { get { return -50; } }

		public override Item Parent { get { return base.Parent; } }

		// Не возвращаем вид классов в этом домене
		internal protected override bool isUseInherits { get { return false; } }

        public override String TypeLabel { get { return "Домен-модуль"; } }

		// Этот домен всегда не корневой
		internal protected override bool RootMode { get { return false; } }

		/// <summary>
		/// Built only while _image_index is -1: a method icon, with a blue mark at the top left
		/// when the parent has the same host and a red one when the host differs; the result then
		/// stays cached.
		/// </summary>
		public override int ImageIndex {
			get {
				if (_image_index == -1)
					using (ImageBuilder builder = new ImageBuilder(Icons.Method))
					{
						// Проверяем наличие привязки в рабочем поле
						if (Parent != null && this != Parent)
						{
							// Если процесс запущен в без оболочки - синия звездочка, иначе - красная
							Bitmap bmp = (this.Host == Parent.Host) ? Resources.InBlue : Resources.InRed;
							builder.AddImage(bmp, JoinImageMode.TopLeft);
						}
						_image_index = Images.GetImageIndex(builder.Image);
					}

				return _image_index;
			}
		}

		public override Color ForeColor { get { return Color.DarkMagenta; } }

		public override ItemType ItemType { get { return ItemType.Module; } }

		public override String Category {
			get {
				if(_category == null) {

					_category = "Модули";
					if (Owner.ItemType == ItemType.RootPart && Admin != null)
						_category += "/" + Admin.Label;
				}
				return _category;
			}
			set { }
		}

		/// <summary>
		/// Computed once while _short_version is negative. The first binary class sets the value,
		/// and later binary classes lower it only with a smaller positive version; for example,
		/// versions 5, 0, 3 give 3. If this still yields 0, the parent's value is read as a
		/// DomainModule.
		/// </summary>
		public override int ShortVersion {
			get {
				if (_short_version < 0) {
					_short_version = 0;
					// Поиск по классам
					foreach (Class cl in Classes) {
						if (cl.HasBin) {
							if (_short_version == 0) _short_version = cl.ShortVersion;
							else if (cl.ShortVersion > 0 && _short_version > cl.ShortVersion)
								_short_version = cl.ShortVersion;
						}
					}
					if (Parent != null && _short_version == 0)
						_short_version = (Parent as DomainModule).ShortVersion;
				}
				return _short_version;
			}
		}

		public override bool IsAccessible { get { return AccessLevel == AccessLevel.Admin; } }

		public override bool IsVisible {
			get {
				if (AccessLevel == AccessLevel.Admin) return true;
				foreach (Domain d in Domains)
					if (d.IsVisible) return true;
				return false;
			}
		}

		protected override string additionToString() { return string.Empty; }

		// Создание домена
		public DomainModule(QUALENIXDomain d, Item own) : base(d, own) { }

		/// <summary>
		/// The suffix appears only for a positive version. The doubled braces come out literally,
		/// because this is plain concatenation and not a format string.
		/// </summary>
		public override string ToString() {
			return (ShortVersion <= 0) ? base.ToString():
				base.ToString() + " {{v." + ShortVersion + "}}";
		}

	}

}
