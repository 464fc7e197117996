namespace qualenix
{
    /// <summary>
    /// Оболочка хоста, на котором работает серверная сборка (ServerEventForm): получается из хоста
    /// присваиванием.
    /// </summary>
    public class CShell
    {
        public CShell(Host host)
        {
            Host = host;
        }

        public Host Host { get; private set; }

        public static implicit operator CShell(Host host)
        {
            return host == null ? null : new CShell(host);
        }
    }
}
