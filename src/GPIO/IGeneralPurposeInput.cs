using System;

namespace Privifen.V7000.GPIO
{
    /// <summary>
    /// An input that is connected to a GPI Port.
    /// </summary>
    public interface IGeneralPurposeInput
    {
        /// <summary>
        /// The GPI Port that the input is connected to.
        /// </summary>
        IGeneralPurposeIOPort Port { get; }

        /// <summary>
        /// The name of this GPI input.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The last recognized state of the GPI input.
        /// </summary>
        GpiState CurrentState { get; set; }

        /// <summary>
        /// This event is fired whenever the input is triggered.
        /// </summary>
        event EventHandler<GpiEventArgs> Triggered;

        /// <summary>
        /// Application dependent data associated with this GPI input.
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// Called by the port to fire the Triggered event.
        /// </summary>
        /// <param name="state">The current state of the input.</param>
        void Trigger(GpiState state);
    }
}
