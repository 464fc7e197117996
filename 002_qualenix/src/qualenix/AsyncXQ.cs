using System;
using System.ComponentModel;
using System.Threading;

namespace qualenix {

	/// <summary>
	/// Класс асинхронной поддержки XQuery-запросов произвольного содержания
	/// </summary>
	public class AsyncXQ : IDisposable {

		#region Описание и создание объекта

		// Обработчик завершения и вывода результатов
		public event XQueryEvent OnReady;
		// Индекс, к которуму относится запрос
		readonly Index index;
		// Объект, выполняющий запрос в фоновом потоке
		readonly BackgroundWorker xquery_worker = new BackgroundWorker();
		// Время начала выполнения потока
		readonly DateTime start_time = DateTime.Now;

		/// <summary>
		/// Конструктор класса - фаза запуска потока для исполнения XQuery 
		/// </summary>
		/// <param name="idx">Индекс, к которому выполняется запрос</param>
		/// <param name="xq">XQuery-запрос</param>
		public AsyncXQ(Index idx, string xq)
		{
			// The start time is taken when the object is created, so the reported elapsed time
			// covers the startup pause as well as the query.
			index = idx;
			// Привязываем методы обработки события DoWork и RunWorkerCompleted
			xquery_worker.DoWork += xquery_worker_DoWork;
			xquery_worker.RunWorkerCompleted += xquery_worker_RunWorkerCompleted;
			// Запускаем исполнение
			xquery_worker.RunWorkerAsync(xq);
		}

		/// <summary>
		/// Фоновый метод, ожидающий исполнения XQuery-запроса на сервере
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">e.Argument - XQuery-запрос. e.Result - готовый запрос</param>
		private void xquery_worker_DoWork(object sender, DoWorkEventArgs e)
		{
			// The worker starts inside the constructor, before a caller can attach OnReady. The
			// short pause gives that time; with no subscriber at the check, no query is sent.
			try
			{
				// Задержка
				Thread.Sleep(10);
				// Контроль - если домен закрыт или отключен прерываем процесс
				if (index.Host == null || OnReady == null) {
					e.Cancel = true;
					return;
				}
				// Вызываем синхронный метод
				e.Result = index.RemoteIndex.XQuery((string)e.Argument, 0u);
			} catch (Exception ex) {
				// Failures are reported through the index, and the run is marked cancelled.
				e.Cancel = true;
				index.showException(ex);
			}
		}

		/// <summary>
		/// Обработчик события завершения XQuery-запроса.
		/// Если прогрессбар еще активен, то отключить и обновить список
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void xquery_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Проверяем необходимость обновления списка
			try{
				if (index != null && !index.IsDisposed) {
					// Copied to a local so a handler removed on another thread cannot turn null
					// between the check and the call.
					XQueryEvent canceler = OnReady;
					if (canceler != null) canceler((string)e.Result, DateTime.Now - start_time);
				}
				Dispose();
			} catch { ; }
		}

		#endregion

		#region Завершение работы компоненты

		/// <summary>
		/// Завершение работы асинхронного процесса 
		/// </summary>
		public void Dispose() { xquery_worker.Dispose(); }

		#endregion
	}

}
