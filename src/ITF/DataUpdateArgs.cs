/*
 * Carries one buffer write to event handlers: the written text, its offset, and the overall
 * changed range.
 */
using System;

namespace Privifen.V7000.ITF
{
    public class DataUpdateArgs : EventArgs
    {
        public string Data { get; set; }
        public uint Offset { get; set; }
        public uint UpdatedStart { get; set; }
        public uint UpdatedEnd { get; set; }
        public uint UpdateLength { get { return UpdatedEnd - UpdatedStart; } }
    }
}
