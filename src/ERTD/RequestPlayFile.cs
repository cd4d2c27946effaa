/*
 * A plain settable record describing a request to play a file on a sign: sign number, display
 * mode, repeat count, drive, library, file name and frame.
 */
using System;
using System.Xml.Serialization;

namespace Privifen.V7000.ERTD
{
	public class RequestPlayFile
	{
        public UInt32 SignNumber { get; set; }
		public DisplayModes DisplayMode { get; set; }
		public UInt32 TimesToDisplay { get; set; }
		public char DriveLetter { get; set; }
		public string Library { get; set; }
		public string Filename { get; set; }
		public UInt32 FrameNumber { get; set; }

		public RequestPlayFile()
		{ }

        /// <summary>
        /// Builds a new instance and assigns each of the seven properties, so later property
        /// assignments on the copy leave the source unchanged.
        /// </summary>
        public RequestPlayFile Copy()
        {
            return new RequestPlayFile()
            {
                DisplayMode = this.DisplayMode,
                DriveLetter = this.DriveLetter,
                Filename = this.Filename,
                FrameNumber = this.FrameNumber,
                Library = this.Library,
                SignNumber = this.SignNumber,
                TimesToDisplay = this.TimesToDisplay
            };
        }
	}
}
