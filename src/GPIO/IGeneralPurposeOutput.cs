using System;

namespace Privifen.V7000.GPIO
{
    /// <summary>
    /// An output that is connected to a GPI Port.
    /// </summary>
    public interface IGeneralPurposeOutput
    {
        /// <summary>
        /// Application dependent data associated with this GPI output.
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// The GPI Port that the output is connected to.
        /// </summary>
        IGeneralPurposeIOPort Port { get; }

        /// <summary>
        /// The name of this GPI output.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The last set state of the GPI output.
        /// </summary>
        GpiState CurrentState { get; set; }

        /// <summary>
        /// This event is fired whenever the state of the output is set.
        /// </summary>
        event EventHandler<GpiEventArgs> Changed;
    }
}
