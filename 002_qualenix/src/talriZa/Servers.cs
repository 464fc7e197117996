/*
 * Flag bits describing what a domain holds: services, classes, children holding them, or an admin.
 * The file also defines a server event delegate.
 */
using System;

namespace talriZa
{
    [Flags()]
    public enum DomainState
    {
        None = 0,
        HasServices = 0x2,
        HasClasses = 0x4,
        HasChildWithServices = 0x8,
        HasChildWithClasses = 0x10,
        HasAdmin = 0x20
    }
    
    public delegate void ServerEvent(int Type, string Params);
}
