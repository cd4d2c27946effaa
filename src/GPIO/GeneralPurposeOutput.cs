using System;

namespace Privifen.V7000.GPIO
{
    /// <summary>
    /// General class for an output that is connected to a GPI Port.
    /// </summary>
    public class GeneralPurposeOutput : IGeneralPurposeOutput
    {
        #region IGeneralPurposeOutput Members

        /// <summary>
        /// This can hold any application dependent data you would like to associate
        /// with this GPI output.  This field is not used internally.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// The GPI Port that the output is connected to.
        /// </summary>
        public IGeneralPurposeIOPort Port { get { return gpiPort; } }

        /// <summary>
        /// The name of this GPI output.
        /// </summary>
        public string Name { get { return outputName; } }

        /// <summary>
        /// The last set state of the GPI output.
        /// </summary>
        public GpiState CurrentState
        {
            get { return gpiState; }
            set
            {
                // The field is updated before the event is raised, so handlers reading
                // CurrentState see the new value.
                gpiState = value;
                // The event is raised on every set, even when the new value equals the old one.
                // Handlers that only care about real changes have to compare the states
                // themselves.
                if (Changed != null)
                    Changed(this, new GpiEventArgs(gpiState));
            }
        }

        /// <summary>
        /// This event is fired whenever the state of the output is set.
        /// </summary>
        public event EventHandler<GpiEventArgs> Changed;
        #endregion

        private IGeneralPurposeIOPort gpiPort = null;
        private string outputName = String.Empty;
        private GpiState gpiState = GpiState.Unknown;

        /// <summary>
        /// Creates a new instance of type GeneralPurposeOutput.
        /// </summary>
        public GeneralPurposeOutput()
        {
            // Each output starts as Unknown until its state is first set. Setting it here raises
            // no event.
            gpiState = GpiState.Unknown;
        }

        /// <summary>
        /// Creates a new instance of type GeneralPurposeOutput.
        /// </summary>
        /// <param name="port">The GPI Port that the output is connected to.</param>
        /// <param name="name">The name of the output.</param>
        public GeneralPurposeOutput(IGeneralPurposeIOPort port, string name)
            : this()
        {
            // Port and name are stored as given, without any null check, and cannot be changed
            // afterwards.
            gpiPort = port;
            outputName = name;
        }
    }
}
