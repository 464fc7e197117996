/*
 * Three severity levels, Warning, Error and Fatal, in rising numeric order.
 */
namespace ixreTra.Exceptions
{
    public enum ThrowableLogType { Warning, Error, Fatal }
}
