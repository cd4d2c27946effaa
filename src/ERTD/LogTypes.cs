/*
 * Bit flags that select which kinds of log message are enabled; the values can be combined with |.
 */
namespace Privifen.V7000.ERTD
{
    using System;
    using System.Xml.Serialization;

    [Flags]
    public enum LogTypes
    {
        None = 0,

        Error = 1 << 0,

        Warning = 1 << 1,

        Info = 1 << 2,

        Trace = 1 << 3,
    }
}
