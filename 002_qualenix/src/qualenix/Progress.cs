using System;

namespace qualenix
{
    /// <summary>
    /// Ход длительной операции: счетчик шагов от 0 до Max с заголовком и иконкой, вложенный в
    /// родительский процесс. Монитор задач узнает о новых процессах через
    /// ProgressProvider.OnCreateProgress и следит за ними через OnProgressState; остановка
    /// процесса из монитора (Dispose) заставляет Step вернуть false.
    /// </summary>
    public class Progress : IDisposable
    {
        private int _value;

        private volatile bool _isDisposed;

        public event ProgressEvent OnProgressState;

        public Progress Parent { get; private set; }

        public string Caption { get; set; }

        public int Max { get; private set; }

        public Icons Icon { get; private set; }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public int Value
        {
            get { return _value; }
            set
            {
                _value = value;
                FireState();
            }
        }

        /// <summary>
        /// Done part in percent (0..100).
        /// </summary>
        public int StepValue
        {
            get { return Max <= 0 ? 0 : (int)Math.Min(100L, Math.Max(0L, 100L * _value / Max)); }
        }

        public int ImageIndex
        {
            get { return Images.GetImageIndex(Icon); }
        }

        public Progress(int max, string caption)
            : this(max, caption, null, Icons.Time)
        {
        }

        public Progress(int max, string caption, Icons icon)
            : this(max, caption, null, icon)
        {
        }

        public Progress(int max, string caption, Progress parent, Icons icon)
        {
            Max = max;
            Caption = caption ?? string.Empty;
            Parent = parent;
            Icon = icon;
            ProgressProvider.CreateProgress(this);
        }

        /// <summary>
        /// One step done; false once the process was stopped.
        /// </summary>
        public bool Step()
        {
            if (_isDisposed) return false;
            Value = _value + 1;
            return !_isDisposed;
        }

        /// <summary>
        /// One step done, named by text in the caption of the next state.
        /// </summary>
        public bool Step(string text)
        {
            if (_isDisposed) return false;
            if (!string.IsNullOrEmpty(text))
                Messages.Status(Caption + ": " + text);
            return Step();
        }

        /// <summary>
        /// One step done on the item.
        /// </summary>
        public bool Step(Item item)
        {
            return Step(item != null ? item.DisplayLabel : null);
        }

        private void FireState()
        {
            ProgressEvent e = OnProgressState;
            if (e != null)
                e(this);
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
            FireState();
            OnProgressState = null;
        }
    }

    /// <summary>
    /// Сообщает подписчикам (монитор задач) о каждом новом процессе Progress.
    /// </summary>
    public static class ProgressProvider
    {
        public static event ProgressEvent OnCreateProgress;

        internal static void CreateProgress(Progress progress)
        {
            ProgressEvent e = OnCreateProgress;
            if (e != null)
                e(progress);
        }
    }
}

namespace qualenix
{
    /// <summary>
    /// Простой процесс без счетчика (только заголовок), о конце которого сообщает OnDispose.
    /// </summary>
    public class SimplyProgress : IDisposable
    {
        public event SimpleMethod OnDispose;

        public string Caption { get; private set; }

        public SimplyProgress(string caption)
        {
            Caption = caption ?? string.Empty;
        }

        public void Dispose()
        {
            SimpleMethod e = OnDispose;
            OnDispose = null;
            if (e != null)
                e();
        }
    }
}
