using System;
using System.Windows.Forms;
namespace qualenix
{
    /// <summary>
    /// Проверка доступности по указанному URL.
    /// Сначала может идти долгий процесс проверки разрешения имени хоста, а потом еще может быть долгий процесс подключения по указанному порту
    /// Если произошло исключение, то это говорит о переднике событий с ошибкой доступа к указанному URL ресурсу
    /// </summary>
    [Obsolete("Класс находится в карантине. Не использовать в новом коде.")]
    public class CheckWebConnection
    {
        private readonly Timer timer;
        private readonly string URL;
        private string error;
        private int time;
        public event CheckWebConnectionEvent OnResult;
        /// <summary>
        /// Конструктор для старта проверки по url
        /// </summary>
        /// <param name="url">ссылка на ресурс для проверки</param>
        public CheckWebConnection(string url)
        {
            try
            {
                URL = url;
                // Ticks every 500 ms on the UI thread, so the result event is raised there rather
                // than on the thread pool.
                timer = new Timer { Interval = 500 };
                timer.Tick += OnTimerTick;
                timer.Start();
                Uri uriResult;
                if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uriResult))
                    throw new Exception("Указан некорректный адрес\n" + url);
                // The lookup starts after the timer exists; a throw here is stored and
                // reported through OnResult on the next tick.
                DoGetHostEntryAsync(uriResult.Host);
            }
            catch (Exception error)
            {
                this.error = error.Message;
                time = 100;
            }
        }
        /// <summary>
        /// Асинхронный метод в ThreadPool для получения имени хоста
        /// </summary>
        /// <param name="ar">резульата кэлбека</param>
        private void GetHostEntryCallback(IAsyncResult ar)
        {
            try
            {
                var result = System.Net.Dns.EndGetHostEntry(ar);
            }
            catch (Exception error)
            {
                this.error = error.Message;
            }
            // Runs on a thread-pool thread whether or not the lookup failed; setting 100 makes the
            // next tick report at once.
            time = 100;
        }
        /// <summary>
        /// Запускает проверку имена хоста
        /// </summary>
        /// <param name="hostname">имя хоста</param>
        private void DoGetHostEntryAsync(string hostname)
        {
            System.Net.Dns.BeginGetHostEntry(hostname, GetHostEntryCallback, new object());
        }
        /// <summary>
        /// Проверка состояния доступности ресурса
        /// </summary>
        /// <param name="sender">кто дернул</param>
        /// <param name="e">параметры</param>
        private void OnTimerTick(object sender, EventArgs e)
        {
            try
            {
                // Without a callback, 100 ticks of 500 ms give up after about 50 seconds and
                // report success if no error was recorded.
                time++;
                if (time < 100)
                    return;
                timer.Enabled = false;
                // The timer is already stopped, so a handler attached after this point never
                // receives a result.
                if (OnResult == null)
                    return;
                var events = OnResult;
                if (events != null)
                    events(URL, error, error == null);
            }
            catch (Exception er)
            {
                timer.Enabled = false;
                Messages.ShowException(er);
            }
        }
    }
}
