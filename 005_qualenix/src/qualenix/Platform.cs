using System;

namespace qualenix
{
    /// <summary>
    /// Разрядность процесса клиента (строка версии в меню).
    /// </summary>
    public static class Platform
    {
        public static bool is32Bit
        {
            get { return IntPtr.Size == 4; }
        }
    }
}
