using System.Text;

namespace Privifen.V7000.ERTD
{
    /// <summary>
    /// Available settings to consider when using a specific <see cref="DimmingControl"/>
    /// </summary>
    public class DimmingOptions
    {
        /// <summary>
        /// [For use with <see cref="DimmingControl.ManualBright"/>] The amount of dimming desired.
        /// (ranging from 0, maximum brightness, to 4, most dim)
        /// </summary>
        public byte? DimValue { get; set; }

        /// <summary>
        /// [Only for use with <see cref="DimmingControl.ManualLuxMin"/> or <see cref="DimmingControl.PhotosensorDim"/>]
        /// The value a measured lux value must fall below or exceed to change display brightness. 
        /// </summary>
        public short? PhotocellOffset { get; set; }

        /// <summary>
        /// [Only for use with <see cref="DimmingControl.PhotosensorDim"/> or <see cref="DimmingControl.Control4"/>]
        /// The minimum percentage of power in regards to day lighting the <see cref="DimmingControl"/> is allowed to
        /// configure the controller to output.
        /// </summary>
        public byte? MinValue { get; set; }

        /// <summary>
        /// [Only for use with <see cref="DimmingControl.PhotosensorDim"/> or <see cref="DimmingControl.Control4"/>]
        /// The maximum percentage of power in regards to day lighting the <see cref="DimmingControl"/> is allowed 
        /// to configure the controller to output.
        /// </summary>
        public byte? MaxValue { get; set; }

        /// <summary>
        /// [Only for use with <see cref="DimmingControl.Timer"/> or <see cref="DimmingControl.Timer2"/>]
        /// The timer offset, in minutes, the display should adjust brightness before sunrise is detected.
        /// </summary>
        public short? SunriseOffset { get; set; }

        /// <summary>
        /// [Only for use with <see cref="DimmingControl.Timer"/> or <see cref="DimmingControl.Timer2"/>]
        /// The timer offset, in minutes, the display should adjust brightness after sunset is detected.
        /// </summary>
        public short? SunsetOffset { get; set; }

        /// <summary>
        /// Every option starts unset, so a new instance carries no settings and its ToString
        /// returns an empty string.
        /// </summary>
        public DimmingOptions()
        {
            // Null marks an option that does not apply to the chosen DimmingControl; ToString
            // leaves unset options out.
            DimValue = null;                // Don't Care
            PhotocellOffset = null;         // Don't Care
            MinValue = null;                // Don't Care
            MaxValue = null;                // Don't Care
            SunriseOffset = null;           // Don't Care
            SunsetOffset = null;            // Don't Care
        }

        /// <summary>
        /// Provides a specifically formatted string listing the valid values within this <see cref="DimmingOptions"/> instance
        /// </summary>
        /// <returns>a best-effort attempt to explicitly provide the command types and according values of this <see cref="DimmingOptions"/> instance</returns>
        public override string ToString()
        {
            // Only options that hold a value are written, in declaration order. When DimValue is
            // unset the result starts with a space, for example " MinValue=10 MaxValue=90".
            StringBuilder str = new StringBuilder();
            if (DimValue.HasValue) str.AppendFormat("DimValue={0}", DimValue.Value);
            if (PhotocellOffset.HasValue) str.AppendFormat(" PhotocellOffset={0}", PhotocellOffset.Value);
            if (MinValue.HasValue) str.AppendFormat(" MinValue={0}", MinValue.Value);
            if (MaxValue.HasValue) str.AppendFormat(" MaxValue={0}", MaxValue.Value);
            if (SunriseOffset.HasValue) str.AppendFormat(" SunriseOffset={0}", SunriseOffset.Value);
            if (SunsetOffset.HasValue) str.AppendFormat(" SunsetOffset={0}", SunsetOffset.Value);
            return str.ToString();
        }
    }
}
