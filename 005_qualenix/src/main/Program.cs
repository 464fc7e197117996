using System;
using System.Linq;
using System.Windows.Forms;
using qualenix;
using qualenix.forms;

namespace main
{
    /// <summary>
    /// Запуск клиента: соединение, главное окно (вход в систему - в его конструкторе) и цикл
    /// сообщений. Первый аргумент, кроме "active-host-id=...", - ссылка или строка поиска,
    /// которую окно откроет после загрузки.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Common.Connection = new Connection(true, true);
            string link = args.FirstOrDefault(a => !a.StartsWith("active-host-id="));
            MainForm form = new MainForm(link, args);
            // вход не удался: окно уже освободило себя
            if (form.IsDisposed) return;
            // Не Application.Run(form): под Mono окно, переданное циклу как главное, не передаёт смену
            // Enabled оконной системе, и после SetAllControlsEnable(false) оно не принимает ввод.
            form.FormClosed += delegate { Application.ExitThread(); };
            form.Show();
            Application.Run();
        }
    }
}
