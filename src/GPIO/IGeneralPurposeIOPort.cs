using System.Collections.ObjectModel;

namespace Privifen.V7000.GPIO
{
    /// <summary>
    /// A port that holds general purpose inputs and outputs.
    /// </summary>
    public interface IGeneralPurposeIOPort
    {
        /// <summary>
        /// The name of the port.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// The inputs of the port.
        /// </summary>
        ReadOnlyCollection<IGeneralPurposeInput> Inputs { get; }

        /// <summary>
        /// The outputs of the port.
        /// </summary>
        ReadOnlyCollection<IGeneralPurposeOutput> Outputs { get; }
    }
}
