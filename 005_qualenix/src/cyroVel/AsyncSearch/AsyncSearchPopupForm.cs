using DevExpress.Utils;
using DevExpress.XtraEditors;
using qualenix.forms;
using System;
using System.Drawing;
using System.Windows.Forms;
using cyroVel.Tasks.Runnables;
using cyroVel.TaskManaging;

namespace cyroVel.AsyncSearch {
	/// <summary>
	/// Асинхронная форма быстрого поиска, без перебоя отрисовки экрана 
	/// </summary>
	public class AsyncSearchPopupForm : XtraForm {
		#region variables
		/// <summary>
		/// Менеджер задач
		/// </summary>
		private AsyncTaskManager manager = new AsyncTaskManager();
		/// <summary>
		/// Границы места вывода формы
		/// </summary>
		private Rectangle ownerBounds;
		/// <summary>
		/// Список источников
		/// </summary>
		private SourceList<Source> sharedSourceList = new SourceList<Source>();
		/// <summary>
		/// Объект с текущим результатом поиска
		/// </summary>
		private ItemsListBoxControl nearComponents = new ItemsListBoxControl();
		/// <summary>
		/// Метка с информацией о загрузке
		/// </summary>
		private Label infoLabel = new Label();
		/// <summary>
		/// Панель с инструментами
		/// </summary>
		private Panel toolPanel = new Panel();
		/// <summary>
		/// Контроллер подсказок
		/// </summary>
		private ToolTipController hintsController = new ToolTipController();
		/// <summary>
		/// Искомый образец с сохранённым состоянием
		/// </summary>
		private String pattern;
		/// <summary>
		/// Переменная с сохранённым состоянием
		/// </summary>
		private ControlState controlState;
		/// <summary>
		/// Переменная с количеством загруженных источников
		/// </summary>
		private Int32 loadedSources;
		/// <summary>
		/// Действие, которое следует выполнить по окончании поиска
		/// </summary>
		private Action endSearchProcedure; 
		#endregion
		/// <summary>
		/// Конструктор формы быстрого поиска
		/// </summary>
		public AsyncSearchPopupForm(Rectangle ownerBounds) {
			this.ownerBounds = ownerBounds;
			Text = "Результаты поиска";
			sharedSourceList.OnAdd += sharedSourceList_OnAdd;
			manager.OnRunnableCompleted += manager_OnRunnableCompleted;
			nearComponents.Dock = DockStyle.Fill;
			nearComponents.DoubleClick += nearCompoents_DoubleClick;
			nearComponents.KeyDown += nearCompoents_KeyDown;
			nearComponents.Scroll += nearCompoents_Scroll;
			nearComponents.MouseWheel += nearCompoents_MouseWheel;
			nearComponents.HorizontalScrollbar = false;
			nearComponents.MouseClick += nearCompoents_MouseClick;
			nearComponents.SelectedIndexChanged += nearCompoents_SelectedIndexChanged;
			infoLabel.Text = "";
			infoLabel.TextAlign = ContentAlignment.MiddleCenter;
			infoLabel.Dock = DockStyle.Fill;
			toolPanel.Dock = DockStyle.Bottom;
			toolPanel.Padding = new Padding(2, 2, 2, 2);
			toolPanel.Height = 29;
			toolPanel.Controls.Add(infoLabel);
			Controls.Add(nearComponents);
			Controls.Add(toolPanel);
			this.FormBorderStyle = FormBorderStyle.None;
			TopMost = true;
			ShowInTaskbar = false;
			Height = 29;
		}
		/// <summary>
		/// Обработчик события деактивации формы
		/// </summary>
		/// <param name="e">Параметры события</param>
		protected override void OnDeactivate(EventArgs e) {
			base.OnDeactivate(e);
			// Closing on deactivation is skipped in the Initial state, because the form has not
			// been shown by a hit yet and has nothing to close.
			if (Visible && controlState != ControlState.Initial) {
				Close();
			}
		}
		/// <summary>
		/// Обработчик события закрытия формы
		/// </summary>
		/// <param name="e">Параметры события</param>
		protected override void OnClosed(EventArgs e) {
			// A close before completion stops the running search and still runs the end-of-search
			// action. When the search has already completed, it is not run again.
			if (controlState != ControlState.Completed) {
				endSearch();
			}
			base.OnClosed(e);
		}
		/// <summary>
		/// Применение текста к области информации
		/// </summary>
		private void applyInfoLabelText() {
			// "All results shown" appears once every source in the shared list has been looked at,
			// even if some were rejected by canAddItem.
			infoLabel.Text = loadedSources >= sharedSourceList.Count ? "Показаны все результаты (" + nearComponents.Items.Count.ToString() + ")" : "Загружено " + nearComponents.Items.Count.ToString() + " элемент(ов)";
		}
		/// <summary>
		/// Применение оптимальной ширины
		/// </summary>
		private void applyPreferWidth() {
		}
		/// <summary>
		/// Метод выполнения отображения формы
		/// </summary>
		private void showForm() {
			Show();
			// The location is set after Show, which places the pop-up directly under the owner's
			// bounds.
			Location = new Point(ownerBounds.X, ownerBounds.Y + ownerBounds.Height);
		}
		/// <summary>
		/// Метод добавления элемента
		/// </summary>
		/// <param name="source">Источник</param>
		/// <returns>True, если элемент можно отобразить</returns>
		private Boolean canAddItem(Source source) {
			if (source.Item == null) 
				return false;
			// Items with an access level below 2 are never listed.
			if ((int)source.Item.AccessLevel < 2)
				return false;
			nearComponents.Items.Add(source);
			return true;
		}
		/// <summary>
		/// Метод загрузки следующей страницы
		/// </summary>
		/// <param name="count">Количество объектов для загрузки</param>
		private void loadNextPage(Int32 count) {
			// The lock is held around the whole page so the background search cannot change the
			// list between the Count check and the index read.
			lock (sharedSourceList) {
				nearComponents.BeginUpdate();
				// The loop counter rises only for accepted items, while loadedSources rises for
				// every source, so a page holds up to count visible items and stops early at the
				// end of the shared list.
				for (Int32 local = 0; local < count && loadedSources < sharedSourceList.Count; loadedSources++) {
					Source key = sharedSourceList[loadedSources];
					if (!canAddItem(key))
						continue;
					local++;
				}
				nearComponents.EndUpdate();
			}
			this.applyPreferWidth();
			applyInfoLabelText();
		}
		/// <summary>
		/// Обработчик события добавления элементов в общий список
		/// </summary>
		/// <param name="source">Источник</param>
		private void sharedSourceList_OnAdd(Source source) {
			// Runs on the main form's UI thread because the list raises OnAdd from the search
			// task. Only the first 10 hits are shown live; later hits stay in the shared list
			// until scrolling pulls them in through loadNextPage.
			qualenix.Common.MainForm.BeginInvoke(new Action(delegate {
				if (nearComponents.Items.Count >= 10)
					return;
				lock (sharedSourceList) {
					// The counter is raised even when the item is rejected, so loadNextPage
					// resumes after every source already looked at rather than testing it again.
					loadedSources++;
					if (!canAddItem(source))
						return;
				}
				if (!this.Visible)
					showForm();
				nearComponents.Refresh();
				applyPreferWidth();
				// The height fits the visible rows plus the 29-pixel tool panel, with 2 extra
				// pixels while fewer than 9 rows are shown. For example, 5 rows of height 17 give
				// 2 + 85 + 29 = 116.
				this.Height = (nearComponents.Items.Count < 9 ? 2 : 0) + nearComponents.ItemHeight * nearComponents.Items.Count + 29;
				// Searching is set only after the first accepted hit, so OnDeactivate does not
				// close the form while it is still in the Initial state.
				controlState = ControlState.Searching;
			}));
		}
		/// <summary>
		/// Обработчик окончания отдельной задачи
		/// </summary>
		/// <param name="runnable">Задача</param>
		private void manager_OnRunnableCompleted(AsyncTaskManager.IRunnable runnable) {
			// This fires for each finished task. With no hits at all, the form closes and OnClosed
			// sees Completed only after the endSearch below, so endSearch can run twice in that
			// path.
			qualenix.Common.MainForm.BeginInvoke(new Action(delegate {
				if (nearComponents.Items.Count == 0) {
					qualenix.Messages.ShowPopupMessage("Ничего не найдено по запросу\n<b>" + pattern + "</b>");
					this.Close();
				} else {
					applyInfoLabelText();
				}
				endSearch();
			}));
		}
		/// <summary>
		/// Метод выполнения открытия выбранного элемента
		/// </summary>
		private void openSelectedItem() {
			Source selected = nearComponents.SelectedItem as Source;
			// The form is closed before the item is opened, so the deactivation that follows does
			// not act on an open pop-up.
			Close();
			// Nothing is opened when no Source is selected.
			if (selected == null)
				return;
			qualenix.Item item = selected.Item;
			if (item == null)
				return;
			(qualenix.Common.MainForm as MainForm).ClassTree.ExpandByItem(item, true);
			item.Run();
		}

		#region NearItems event handlers
		/// <summary>
		/// Обработчик события "Двойной щелчок"
		/// </summary>
		/// <param name="sender">Источник</param>
		/// <param name="e">Аргументы</param>
		private void nearCompoents_DoubleClick(object sender, EventArgs e) {
			hideItemHint();
			openSelectedItem();
		}
		/// <summary>
		/// Обработчик события "Нажатие клавиши"
		/// </summary>
		/// <param name="sender">Источник</param>
		/// <param name="e">Аргументы</param>
		void nearCompoents_KeyDown(object sender, KeyEventArgs e) {
			hideItemHint();
			switch (e.KeyCode) {
				case Keys.Return:
					openSelectedItem();
					break;
				case Keys.Escape:
					Close();
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Обработчик события "Изменение выбранного элемента"
		/// </summary>
		/// <param name="sender">Источник</param>
		/// <param name="e">Аргументы</param>
		private void nearCompoents_SelectedIndexChanged(object sender, EventArgs e) {
			// Paging starts only once the list holds more than the first 10 live hits.
			if (nearComponents.Items.Count <= 10)
				return;
			continueItemsCount(11);
		}
		/// <summary>
		/// Метод продолжения счёта объектов в списке
		/// </summary>
		/// <param name="topLimit">Верхний лимит непрерывного счёта</param>
		private void continueItemsCount(Int32 topLimit) {
			this.applyPreferWidth();
			// The next page of 10 is loaded when fewer than topLimit items remain from the top
			// visible row to the end of the list. For example, with 25 items and TopIndex 15, 10 <
			// 11 triggers a load.
			if (nearComponents.Items.Count - nearComponents.TopIndex < topLimit) {
				loadNextPage(10);
			}
		}
		/// <summary>
		/// Обработчик события "Прокрутка списка"
		/// </summary>
		/// <param name="Sender">Источник</param>
		/// <param name="e">Аргументы</param>
		private void nearCompoents_Scroll(object Sender, ScrollEventArgs e) {
			hideItemHint();
			continueItemsCount(11);
		}
		/// <summary>
		/// Обработчик события "Прокрутка списка колёсиком мыши"
		/// </summary>
		/// <param name="sender">Источник</param>
		/// <param name="e">Аргументы</param>
		private void nearCompoents_MouseWheel(object sender, MouseEventArgs e) {
			hideItemHint();
			// The wheel uses a larger margin of 13, so loading starts before a wheel step reaches
			// the last rows.
			continueItemsCount(13);
		}
		/// <summary>
		/// Метод получения элемента по ординате точки
		/// </summary>
		/// <param name="control">Список объектов</param>
		/// <param name="x">Абсцисса строки</param>
		/// <param name="y">Ордината точки</param>
		/// <returns>Элемент по выбранной точке</returns>
		private Source getItemByPoint(ItemsListBoxControl control, Int32 x, Int32 y) {
			Int32 index = control.IndexFromPoint(new Point(x, y));
			if (index == -1)
				return null;
			return control.GetItem(index) as Source;
		}
		/// <summary>
		/// Обработчик события "Щелчок мыши"
		/// </summary>
		/// <param name="sender">Источник</param>
		/// <param name="e">Аргументы</param>
		private void nearCompoents_MouseClick(object sender, MouseEventArgs e) {
			hideItemHint();
			ItemsListBoxControl control = sender as ItemsListBoxControl;
			Source source = getItemByPoint(control, e.X, e.Y);
			// The click is ignored when it falls outside any row or on a source without an item.
			if (source == null || source.Item == null)
				return;
			switch (e.Button) {
				case MouseButtons.Right:
					showItemHintPossibly(control, e.X, e.Y);
					break;
			}
		}
		#endregion

		/// <summary>
		/// Метод отображения подсказки для объекта с проверкой
		/// </summary>
		/// <param name="control">Список объектов</param>
		/// <param name="x">Абсцисса элемента</param>
		/// <param name="y">Ордината элемента</param>
		private void showItemHintPossibly(ItemsListBoxControl control, Int32 x, Int32 y) {
			Source source = getItemByPoint(control, x, y);
			if (source == null)
				return;
			qualenix.Item item = source.Item;
			if (item == null)
				return;
			hintsController.ShowHint("Путь: " + item.FullLabel +
							"\nId: " + item.Id + 
							(source.Info == null ? "" : "\n" + source.Info),
						item.Label, control.PointToScreen(new Point(x, y)));
		}
		/// <summary>
		/// Метод скрытия подсказки с элемента
		/// </summary>
		private void hideItemHint() {
			hintsController.HideHint();
		}
		/// <summary>
		/// Метод, выполняемый по начале поиска
		/// </summary>
		public void beginSearch(qualenix.ItemList hosts, String pattern, Single near, Action endSearchProcedure) {
			// Loaded state is reset before the new task is appended, so hits from this search
			// start counting from zero.
			this.endSearchProcedure = endSearchProcedure;
			this.pattern = pattern;
			nearComponents.Highlight = pattern;
			controlState = ControlState.Initial;
			sharedSourceList.Clear();
			loadedSources = 0;
			SearchOnHostRunnable source = new SearchOnHostRunnable(sharedSourceList, hosts, pattern);
			manager.append(this, source);
		}
		/// <summary>
		/// Метод, выполняемый по окончании поиска
		/// </summary>
		public void endSearch() {
			// The manager's tasks for this form are interrupted before the state is marked
			// Completed and the caller's action is run.
			manager.interrupt(this);
			controlState = ControlState.Completed;
			if (endSearchProcedure != null)
				endSearchProcedure();
		}
		/// <summary>
		/// Метод высвобождения занятых ресурсов
		/// </summary>
		/// <param name="disposing">True, если ресурсы были выделены, иначе - False.</param>
		protected override void Dispose(bool disposing) {
			// The IsDisposed check stops a second Dispose from running endSearch and the
			// unsubscribing again.
			if (IsDisposed)
				return;
			if (disposing) {
				// Ending the search first keeps the task from raising OnAdd or completion
				// callbacks into a disposed form.
				endSearch();
				sharedSourceList.OnAdd -= sharedSourceList_OnAdd;
				manager.OnRunnableCompleted -= manager_OnRunnableCompleted;
				nearComponents.DoubleClick -= nearCompoents_DoubleClick;
				nearComponents.KeyDown -= nearCompoents_KeyDown;
				nearComponents.Scroll -= nearCompoents_Scroll;
				nearComponents.MouseWheel -= nearCompoents_MouseWheel;
				nearComponents.MouseClick -= nearCompoents_MouseClick;
				nearComponents.Dispose();
				infoLabel.Dispose();
				hintsController.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Перечисление возможных состояний поиска
		/// </summary>
		private enum ControlState {
			/// <summary>
			/// Начальное состояние
			/// </summary>
			Initial,
			/// <summary>
			/// Процесс поиска
			/// </summary>
			Searching,
			/// <summary>
			/// Конец поиска
			/// </summary>
			Completed
		}
	}
}
