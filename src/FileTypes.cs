using System;

namespace Privifen.V7000
{

    /// <summary>
    /// This class contains predefined values to use when setting custom file filters.
    /// </summary>
    public static class FileTypes
    {
        /// <summary>
        /// String wildcard
        /// </summary>
        public static string Wildcard { get { return "*"; } }
        
        /// <summary>
        /// Privifen Sequence File
        /// </summary>
        public static string SQ7 { get { return "SQ7"; } }
        
        /// <summary>
        /// Privifen Message File
        /// </summary>
        public static string SD7 { get { return "SD7"; } }
        
        /// <summary>
        /// Privifen Config File
        /// </summary>
        public static string SC7 { get { return "SC7"; } }
        
        /// <summary>
        /// Standard Sequence File
        /// </summary>
        public static string SEQ { get { return "SEQ"; } }
        
        /// <summary>
        /// Standard Message File
        /// </summary>
        public static string MSG { get { return "MSG"; } }

        /// <summary>
        /// Standard Display List File
        /// </summary>
        public static string DL7 { get { return "DL7"; } }

        /// <summary>
        /// Standard Solid Pages File
        /// </summary>
        public static string SP7 { get { return "SP7"; } }

        /// <summary>
        /// Standard AVI Video
        /// </summary>
        public static string AVI { get { return "AVI"; } }

        /// <summary>
        /// Standard Animated Solid Pages File
        /// </summary>
        public static string CA7 { get { return "CA7"; } }

        /// <summary>
        /// Standard VLC Video
        /// </summary>
        public static string VLC { get { return "VLC"; } }

        /// <summary>
        /// Standard VLC Video
        /// </summary>
        public static string VMD { get { return "VMD"; } }

        /// <summary>
        /// Standard Bitmap Image
        /// </summary>
        public static string BMP { get { return "BMP"; } }

        /// <summary>
        /// Standard JPG Image
        /// </summary>
        public static string JPG { get { return "JPG"; } }

        /// <summary>
        /// Standard PNG Image
        /// </summary>
        public static string PNG { get { return "PNG"; } }

        /// <summary>
        /// Standard TIF Image
        /// </summary>
        public static string TIF { get { return "TIF"; } }

        /// <summary>
        /// Standard GIF Image
        /// </summary>
        public static string GIF { get { return "GIF"; } }

        /// <summary>
        /// Standard MOV Video
        /// </summary>
        public static string MOV { get { return "MOV"; } }

        /// <summary>
        /// Privifen Library File
        /// </summary>
        public static string LIB { get { return "LIB"; } }

        /// <summary>
        /// Privifen Sign File
        /// </summary>
        public static string SIGN { get { return "SIGN"; } }

    }
}
