/*
 * Declares three mode enumerations; only DeployMode gives explicit values, with -1 for Uncknown
 * and zero for None.
 */
using System;

namespace qualenix
{
    public enum DeployMode
    {
        Uncknown = -1,
        None = 0,
        ContextDomain = 1,
        ContextHost = 2
    }

    public enum DetailMode
    {
        None,
        Bottom,
        Right
    }

    public enum DragMode
    {
        None,
        Object,
        Node,
        Path,
        Name,
        Label,
        FullName,
        FullLabel,
        FieldPath
    }
}
