/*
 * Models an organization domain. Its child list joins domain views built from the root with the
 * base domains, and stays cached in _domains until a full reset or disposal. For non-admins,
 * visibility is possible only inside a work part and depends on access level, class display
 * settings and visible child domains. AllClasses flattens the domain's own classes, their nested
 * classes and the classes of component-type child domains, locking each source list while reading
 * it. Hide, ShowClassesAttr and Details are backed by the domain's stored attributes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using ixreTra.Properties;
using talriZa;

namespace qualenix {
	/// <summary>
	/// Домен организации
	/// </summary>
	public class DomainOrganization : StorageDomain {

		// Статические члены
		private ItemList _domains;

		[Browsable(false)]
        public override int SortIndex { get { return -10; } }

		[Browsable(false)]
        public override bool ShowClasses {
            get {
                return ShowClassesAttr ||
                    AccessLevel == AccessLevel.Admin;
            }
        }
		
        /// <summary>
        /// Created once with uniqueness by full id. Views from the root are added before the base
        /// domains, and the list stays cached until Reset with ResetGoal.All or Dispose clears it.
        /// </summary>
        public override ItemList Domains {

            get {
                if (_domains == null) {
                    _domains = new ItemList(UniqueType.FullId);

                    // Добавляем виды доменов
                    if (Root != null) {
						ItemList views = ItemFactory.CreateViews(Root, this, ItemType.DomainView);
						_domains.Add(views);
					}

                    // Добавляем системные домены
                    _domains.Add(base.Domains);
                }
                return _domains;
            }
        }

		/// <summary>
		/// The checks run in order: admins see everything; outside a work part the result is false.
		/// Inside a work part, any positive access level, shown classes, or accessible classes
		/// while not hidden make it visible; failing those, any visible child domain does.
		/// </summary>
		public override bool IsVisible {
            get {
                if (AccessLevel == AccessLevel.Admin) return true;
				if (Part != null && Part.ItemType == ItemType.WorkPart) {

					// Закрытая организация
					if (AccessLevel > 0) return true;

					// Если есть права на родительские классы или показать
					if (ShowClasses || (AccesibleClasses.Count > 0 && !Hide)) return true;

					// Ищем видимый подчиненный домен
					foreach (Domain domain in Domains)
						if (domain.IsVisible) return true;

				}

                return false;
            }
        }

        public override int ImageIndex {
            get {
                if (Class == null || Class.Icon == null) return Images.GetImageIndex(Icons.House);
                else return Class.ImageIndex;
            }
        }

        public override String Category { get { return string.Empty; } set { base.Category = value; } }

        public override String TypeLabel { get { return "Домен-база"; } }

        /// <summary>
        /// Builds a new list on every call. Only ComponentDomain children contribute their classes,
        /// so storage-type child domains add nothing here.
        /// </summary>
        public override ItemList AllClasses {
            get {
                ItemList all = new ItemList();
				ItemList classes = Classes;

				if (classes != null) {
					lock (classes) {
						all.AddRange(classes);
						foreach (Class item in classes)
							all.AddRange(item.AllClasses);
					}
				}
					
				ItemList domains = Domains;
				if (domains != null) {
					lock (domains) {
						foreach (Domain d in domains) {
							if (d is ComponentDomain)
								all.AddRange(d.AllClasses);
						}
					}
				}

				return all;
			}
        }

		public override ItemType ItemType { get { return ItemType.Organization; } }

		public override Color ForeColor { get { return Hide ? Color.Gray : Color.DarkGreen; } }

		[DisplayName("Скрывать")]
		public bool Hide { get { return GetBoolAttrValue("Hide"); } set { SetAttrValue("Hide", value); } }

		[DisplayName("Показывать классы"), Category("Main"), DefaultValue(false)]
		public bool ShowClassesAttr {
			// Reads true when either of two attribute names is set but writes only ShowClasses, so
			// a set ShowOrgClasses keeps this true even after assigning false.
			get { return GetBoolAttrValue("ShowClasses") || GetBoolAttrValue("ShowOrgClasses"); }
			set { SetAttrValue("ShowClasses", value); }
		}

		[DisplayName("Реквизиты организации"), Browsable(false)]
		public Object Details {
			// Returns null when the system part has no ORG_DETAILS class. Otherwise that class
			// builds the object from the stored attribute value.
			get {
				if (DetailsClass == null) return null;
				return DetailsClass.GetObject(GetAttrValue("Delails"));
			}
		}

		private Class DetailsClass {
			get {
				Part system = Host.System;
				if (system == null) return null;
				return system.GetClass("ORG_DETAILS");
			}
		}

		// Конструктор домена
		public DomainOrganization(QUALENIXDomain d, Item own) : base(d, own) { }

		public override void Reset() { Reset(ResetDepth.Self, ResetGoal.All); }

		/// <summary>
		/// Drops the cached domain list only for ResetGoal.All, and does so before the base reset
		/// runs with the same depth and goal.
		/// </summary>
		public override void Reset(ResetDepth depth, ResetGoal goal) {
			Reset(goal);
			base.Reset(depth, goal);
		}

		private void Reset(ResetGoal goal) {
			if(goal == ResetGoal.All && _domains != null)
				lock(_domains) {
					// 1. Очищаем свои списки от подчиненных ресурсов
					_domains.Clear();
					// 2. Удаляем свои списки
					_domains.Dispose(); _domains = null;
				}
		}

		/// <summary>
		/// Clears, disposes and nulls the cached list under its own lock, so a later Domains read
		/// rebuilds it, and then disposes the base.
		/// </summary>
		public override void Dispose() {
			if (_domains != null)
				lock (_domains) {
					// 1. Очищаем свои списки от подчиненных ресурсов
					_domains.Clear();
					// 2. Удаляем свои списки
					_domains.Dispose(); _domains = null;
				}
			base.Dispose();
		}

	}

}
