using System;

namespace Privifen.V7000.GPIO
{
    /// <summary>
    /// General class for an input that is connected to a GPI Port.
    /// </summary>
    public class GeneralPurposeInput : IGeneralPurposeInput
    {
        #region IGeneralPurposeInput Members

        /// <summary>
        /// The GPI Port that the input is connected to.
        /// </summary>
        public IGeneralPurposeIOPort Port { get { return gpiPort; } }

        /// <summary>
        /// The name of this GPI input.
        /// </summary>
        public string Name { get { return inputName; } }

        /// <summary>
        /// The last recognized state of the GPI input.
        /// </summary>
        public GpiState CurrentState { get { return gpiState; } set { gpiState = value; } }
        
        /// <summary>
        /// This event is fired whenever the input is triggered.
        /// </summary>
        public event EventHandler<GpiEventArgs> Triggered;

        /// <summary>
        /// This can hold any application dependent data you would like to associate
        /// with this GPI input.  This field is not used internally.
        /// </summary>
        public object Tag { get; set; }

        #endregion

        private IGeneralPurposeIOPort gpiPort = null;
        private string inputName = String.Empty;
        private GpiState gpiState = GpiState.Unknown;

        /// <summary>
        /// Creates a new instance of type GeneralPurposeInput.
        /// </summary>
        public GeneralPurposeInput()
        {
            // Every input starts as Unknown, so the first Trigger with any other state raises the
            // event.
            gpiState = GpiState.Unknown;
        }

        /// <summary>
        /// Creates a new instance of type GeneralPurposeInput.
        /// </summary>
        /// <param name="port">The GPI Port that the input is connected to.</param>
        /// <param name="name">The name of the input.</param>
        public GeneralPurposeInput(IGeneralPurposeIOPort port, string name)
            : this()
        {
            // Port and name are stored as given, without any null check.
            gpiPort = port;
            inputName = name;
        }

        /// <summary>
        /// Called by the IGeneralPurposeIOPort interface to fire the Triggered event.
        /// </summary>
        /// <param name="state">The current state of the input.</param>
        public void Trigger(GpiState state)
        {
            // The state is stored whenever the reported state differs from the stored one, even
            // with no handler attached. Reporting the same state twice raises the event only once.
            if (gpiState != state)
            {
                gpiState = state;
                // The event carries the newly stored state, so handlers see the same value that
                // CurrentState now returns.
                Triggered?.Invoke(this, new GpiEventArgs(state));
            }
        }
    }
}
