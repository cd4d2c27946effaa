using System;

namespace Privifen.V7000.GPIO
{
    /// <summary>
    /// This class contains the state passed when a general purpose input changes.
    /// </summary>
    public class GpiEventArgs : EventArgs
    {
        /// <summary>
        /// State of the general purpose input.
        /// </summary>
        public GpiState State { get; set; }

        /// <summary>
        /// Convenience constructor
        /// </summary>
        public GpiEventArgs(GpiState state)
        {
            // The state is stored as given, with no check, so a handler sees exactly the value the
            // raiser passed in.
            State = state;
        }
    }
}
