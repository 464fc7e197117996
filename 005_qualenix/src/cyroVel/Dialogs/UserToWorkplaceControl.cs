/*
 * Pairs an item picked on the left with domains ticked on the right. In user mode the left tree
 * lists users assigned to Source and the right tree lists solution domains; in class mode the left
 * lists classes and solution domains and the right lists organizations. A left selection starts a
 * background worker that finds every candidate domain under Source and which of them already hold
 * the item. Ticking on the right only queues domains in lstAddItem or lstDelItem, and Save applies
 * both queues. Up and Down walk Source along its Base chain, with a stack to retrace.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using qualenix;
using DevExpress.XtraBars;
using talriZa;

namespace cyroVel.Dialogs
{
	/// <summary>
	/// Соотносит пользователей и рабочие места
	/// </summary>
	public partial class UserToWorkplaceControl : QualenixControl
	{
		/// <summary>
		/// Элемент выбирается для классов/рабочих мест, а не пользователей
		/// </summary>
		private readonly bool _classMode;

		/// <summary>
		/// Кнопка ОК всегда видна
		/// </summary>
		public override bool Ok_Visible
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Кнопка сохранения всегда видна
		/// </summary>
		public override bool Save_Visible
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Backing field; assign through Source so the left list is rebuilt.
		/// </summary>
		private StorageDomain _source;

		/// <summary>
		/// На кого смотрим
		/// </summary>
		private StorageDomain Source
		{
			get
			{
				return _source;
			}
			set
			{
				// Reassigning the same domain skips the reload and keeps the left list's checks.
				if (value == Source)
				{
					return;
				}
				_source = value;
				ItemList items;
				// Class mode lists each class followed by its direct subclasses, then the solution
				// domains; user mode lists the assigned users.
				if (_classMode)
				{
					items = GetClassesWithChilds(value.Classes);
					items.AddRange(GetDomains(value, ItemType.DomainSolution));
				} else
				{
					items = value.GetUsers(QUALENIXItem.UsersTypes.Assigned);
				}

				using (new WaitCursor())
				{
					usersList.Init(items);
					usersList.Tree.ExpandAll();
					// Refreshes the header caption and the Down button for the new Source.
					SetControls();
				}
			}
		}

		private User _currentUser;

		private User CurrentUser
		{
			get
			{
				if (_currentUser == null)
				{
					// Cached until the next left selection; the first checked entry wins, the
					// focused one only when nothing is checked.
					_currentUser = usersList.Result.Length > 0
						? usersList.Result[0] as User
						: usersList.FocusedValue as User;
				}
				return _currentUser;
			}
		}

		private Class _currentClass;

		private Class CurrentClass
		{
			get
			{
				if (_currentClass == null)
				{
					_currentClass = usersList.Result.Length > 0
						? usersList.Result[0] as Class
						: usersList.FocusedValue as Class;
				}
				return _currentClass;
			}
		}

		/// <summary>
		/// Not cached; it follows whichever entry has focus when read.
		/// </summary>
		private DomainSolution CurrentWorkplace { get => usersList.FocusedValue as DomainSolution; }

		/// <summary>
		/// Стек навигации, чтоб не напрягать пользователя сигнализацией
		/// </summary>
		private readonly Stack<StorageDomain> stack = new Stack<StorageDomain>();

		public UserToWorkplaceControl(StructureItem root, bool classMode)
		{
			// The mode must be set and the controls created before Source is assigned, since its
			// setter branches on the mode and fills usersList.
			_classMode = classMode;
			InitializeComponent();
			Text = classMode
				? "Выберите класс/рабочее место. После, организации, в которые его нужно наследовать"
				: "Выберите пользователя. После, рабочие места, в которые его нужно назначить";

			ViewContext = root;
			// When root is not itself a storage domain, browsing starts at its Base.
			Source = root as StorageDomain ?? root.Base;
		}

		/// <summary>
		/// Для кнопки Downs определяет появление стрелочки
		/// </summary>
		protected override void SetControls()
		{
			biHeader.Caption = Source.FullLabel;
			// Down is enabled only after an Up has left a domain to return to.
			bbiDown.Enabled = stack.Count > 0;
			base.SetControls();
		}

		/// <summary>
		/// Список полных наследователей для классов
		/// </summary>
		private static ItemList GetClassesWithChilds(ItemList list)
		{
			ItemList retVal = new ItemList();
			// Only one level of child classes is added.
			foreach (Class c in list)
			{
				retVal.Add(c);
				retVal.AddRange(c.Classes);
			}

			return retVal;
		}

		/// <summary>
		/// Список доменов
		/// </summary>
		private static ItemList GetDomains(Domain value, ItemType type)
		{
			return GetDomains(value, type, false);
		}

		/// <summary>
		/// Список доменов
		/// </summary>
		private static ItemList GetAllDomains(Domain value, ItemType type)
		{
			return GetDomains(value, type, true);
		}

		/// <summary>
		/// Список доменов
		/// </summary>
		private static ItemList GetDomains(Domain value, ItemType type, bool all)
		{
			// Keeps non-null domains whose ItemType is not exactly OrgManager (the XOR is None
			// only then) and shares a flag with type; all picks AllDomains over the direct
			// Domains.
			return new ItemList(
					Array.FindAll((
							all
							? value.AllDomains
							: value.Domains
							).ToArray(),
						x => x != null && (x.ItemType ^ ItemType.OrgManager) != ItemType.None && (x.ItemType & type) != ItemType.None
					)
				);
		}

		/// <summary>
		/// Domains queued to gain or lose the left item; cleared on each left selection and after
		/// Save.
		/// </summary>
		private readonly List<Domain> lstAddItem = new List<Domain>();
		private readonly List<Domain> lstDelItem = new List<Domain>();

		/// <summary>
		/// При выборе флажка формируются новые списки
		/// </summary>
		private void OnCheck(Item current, Domain domain, bool nodeChecked, bool exist)
		{
			// For example, a user already assigned to D gives exist = true, so unticking D queues
			// it for deletion and ticking it again dequeues it.
			List<Domain> list = exist ? lstDelItem : lstAddItem;

			// Remove drops one occurrence, so a domain is queued at most once.
			if (exist && nodeChecked || !exist && !nodeChecked)
			{
				list.Remove(domain);
			} else if (!list.Contains(domain))
			{
				list.Add(domain);
			}
		}

		public override void Save()
		{
			// The queues apply to every checked left item; additions run before removals.
			if (_classMode)
			{
				ItemList cls = GetCheckedItems();
				ChangeItemAndReset(lstAddItem, cls, true);
				ChangeItemAndReset(lstDelItem, cls, false);
			} else
			{
				ItemList usr = GetCheckedItems();
				ChangeUsersAndReset(lstAddItem, usr, true);
				ChangeUsersAndReset(lstDelItem, usr, false);
			}
			Source.Reset();
			Source.FireOnChange();
			lstAddItem.Clear();
			lstDelItem.Clear();
			NeedSave = false;
		}

		/// <summary>
		/// Создать список из выбранных объектов
		/// </summary>
		/// <returns></returns>
		private ItemList GetCheckedItems()
		{
			ItemList retVal = new ItemList();
			object[] checks = usersList.Result;
			foreach (object obj in checks)
			{
				retVal.Add(obj as Item);
			}
			return retVal;
		}

		/// <summary>
		/// Операция с классами
		/// </summary>
		private static void ChangeItemAndReset(List<Domain> domLst, ItemList classes, bool add)
		{
			foreach (Item item in classes)
			{
				foreach (Domain dom in domLst)
				{
					// Only organization domains in the queue are acted on.
					if (dom is DomainOrganization baseDom)
					{
						if (add)
						{
							if (item is Class cls)
							{
								Class find = baseDom.FindClass(cls.Id);
								// A class that baseDom reaches only by inheritance (its Domain
								// differs) still counts as missing and is inherited here.
								if (find == null || find.Domain != baseDom)
								{
									cls.InheritTo(GetNewOwner(cls, dom));
								}
							} else if (item is DomainSolution place)
							{
								Domain find = baseDom.FindDomain(place.Id);
								if (find == null || find.Domain != baseDom)
								{
									place.InheritTo(dom);
								}
							}
						} else
						{
							// Looks the item up by id and type; when nothing is found, nothing is
							// removed.
							FindItemInBase(item, baseDom)?.Remove();
						}
					}
				}
			}
		}

		/// <summary>
		/// Владелец класса не всегда домен
		/// </summary>
		private static StructureItem GetNewOwner(Class cls, Domain dom)
		{
			// A subclass is placed under dom's class with its owner's id if one exists, otherwise
			// directly under dom.
			if (cls.Owner.ItemType != ItemType.OrgManager)
			{
				StructureItem find = dom.FindClass(cls.Owner.Id);
				return find ?? dom as StructureItem;
			}
			return dom;
		}

		private static Item FindItemInBase(Item item, DomainOrganization baseDom)
		{
			switch (item.ItemType)
			{
				case ItemType.DomainSolution:
					return baseDom.FindDomain(item.Id);
				case ItemType.Class:
					return baseDom.FindClass(item.Id);
				default:
					return null;
			}
		}

		private static void InheritDomainWithChilds(StructureItem place, Domain dom)
		{
			StructureItem newPlace = dom.InheritTo(place);
			foreach (Domain child in GetDomains(dom, ItemType.DomainSolution))
			{
				InheritDomainWithChilds(newPlace, child);
			}
		}

		/// <summary>
		/// Работа с пользователями
		/// </summary>
		private static void ChangeUsersAndReset(List<Domain> domLst, ItemList users, bool add)
		{
			foreach (Domain dom in domLst)
			{
				if (add)
				{
					dom.AddUsers(users);
				} else
				{
					dom.RemoveUsers(users);
				}
				dom.Reset();
				dom.FireOnChange();
				// Resets the Base's user lists so other views see the new assignments.
				dom.Base.ResetUserLists();
			}
		}

		private static bool IsDomainContainsItem(Item domain, Item itm)
		{
			if (itm == null)
			{
				return false;
			}
			if (!(domain is DomainOrganization domOrg))
			{
				return false;
			}
			// Class first, then domain with the same id; it counts only if owned directly,
			// matching the test in DoNode.
			Item find = (Item)domOrg.FindClass(itm.Id) ?? domOrg.FindDomain(itm.Id);
			return find != null && find.Domain == domain;
		}

		private static bool IsDomainContainsUser(Item domain, User user)
		{
			var box = domain as DomainSolution;
			return box.GetUsers(QUALENIXItem.UsersTypes.Assigned).Contains(user);
		}

		/// <summary>
		/// Вверх
		/// </summary>
		private void OnUpClick(object sender, ItemClickEventArgs e)
		{
			if (Source.Base == null)
			{
				return;
			}
			// Push before switching so Down can restore this domain.
			stack.Push(Source);
			Source = Source.Base;
		}

		/// <summary>
		/// Вниз
		/// </summary>
		private void OnDownClick(object sender, ItemClickEventArgs e)
		{
			if (stack.Count == 0)
			{
				return;
			}
			// For example, after Up from A to B, Down returns to A and empties the stack,
			// disabling Down.
			Source = stack.Pop();
		}

		/// <summary>
		/// Отобразить дерево флагов
		/// </summary>
		private void UsersList_OnSelect(object sender)
		{
			if (sender == null)
			{
				return;
			}

			// Drop the cached item and queued changes so the new selection starts fresh.
			_currentUser = null;
			_currentClass = null;
			lstAddItem.Clear();
			lstDelItem.Clear();

			progressPanel.Visible = true;
			// _worker marks the newest worker so results from earlier ones are ignored.
			var worker = _worker = new BackgroundWorker();
			worker.DoWork += Worker_DoWork;
			worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
			// Class mode falls back to the focused solution domain when no class is selected.
			worker.RunWorkerAsync(_classMode ? CurrentClass as object ?? CurrentWorkplace : CurrentUser);
		}

		private BackgroundWorker _worker;

		private struct AllNChecked
		{
			public ItemList All;
			public Item[] Checked;
		}

		/// <summary>
		/// Сбор данных для вывода результата
		/// </summary>
		private void Worker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Runs off the UI thread; class mode searches organizations, user mode solution
			// domains, at every level under Source.
			ItemType type = _classMode ? ItemType.DomainOrganization : ItemType.DomainSolution;
			var all = GetAllDomains(Source, type);
			Item[] chk =
				Array.FindAll(
					all.ToArray(),
					x => _classMode ? IsDomainContainsItem(x, e.Argument as Item) : IsDomainContainsUser(x, e.Argument as User)
				);
			AllNChecked all_n_chk = new AllNChecked()
			{
				All = all,
				Checked = chk
			};
			e.Result = all_n_chk;
		}

		/// <summary>
		/// Заполнение списка с учётом выделения
		/// </summary>
		private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Every finished worker is unhooked and disposed, including stale ones.
			if (sender is BackgroundWorker worker)
			{
				worker.DoWork -= Worker_DoWork;
				worker.RunWorkerCompleted -= Worker_RunWorkerCompleted;
				worker.Dispose();
			}

			// A newer selection replaced _worker, so this result is dropped and the panel stays up
			// for the newer one.
			if (sender != _worker)
			{
				return;
			}

			AllNChecked all_n_chk = (AllNChecked)e.Result;
			wokplacesList.Init(all_n_chk.All, all_n_chk.Checked);
			wokplacesList.Tree.ExpandAll();
			progressPanel.Visible = false;
		}

		/// <summary>
		/// Запись связок соответственно выделению
		/// </summary>
		private void WokplacesList_OnCheck(object sender)
		{
			// When the sender is not a tree node, every node is re-evaluated.
			var node = sender as DevExpress.XtraTreeList.Nodes.TreeListNode;
			User user = CurrentUser;
			Class cls = CurrentClass;
			DomainSolution place = CurrentWorkplace;
			Item current = user ?? cls as Item ?? place;
			if (current == null)
			{
				return;
			}
			if (node != null)
			{
				DoNode(node, current);
			} else
			{
				DoAllNodes(wokplacesList.Nodes, current);
			}
			// Toggling a node back to its stored state empties its queue, so Save is no longer
			// needed.
			NeedSave = lstAddItem.Count > 0 || lstDelItem.Count > 0;
		}

		/// <summary>
		/// Проверяем все доступные элементы
		/// </summary>
		private void DoAllNodes(DevExpress.XtraTreeList.Nodes.TreeListNodes nodes, Item current)
		{
			foreach (DevExpress.XtraTreeList.Nodes.TreeListNode node in nodes)
			{
				DoNode(node, current);
				DoAllNodes(node.Nodes, current);
			}
		}

		/// <summary>
		/// Проверяем элемент
		/// </summary>
		private void DoNode(DevExpress.XtraTreeList.Nodes.TreeListNode node, Item current)
		{
			// Nodes not tagged with a domain are skipped.
			if (!(node.Tag is Domain ownr))
			{
				return;
			}
			bool exist;
			if (_classMode)
			{
				Item find = (Item)ownr.FindClass(current.Id) ?? ownr.FindDomain(current.Id);
				// With no match find is null, so exist is false.
				exist = find?.Domain == ownr;
			} else
			{
				ItemList lst = ownr.GetUsers(QUALENIXItem.UsersTypes.Assigned);
				exist = lst.Contains(current);
			}
			OnCheck(current, ownr, node.Checked, exist);
		}
	}
}
