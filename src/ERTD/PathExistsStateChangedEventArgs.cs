/*
 * Tells handlers which kind of path, the file or its directory, changed existence and whether it
 * now exists.
 */
using System;

namespace Privifen.V7000.ERTD
{
    public class PathExistsStateChangedEventArgs : EventArgs
    {
        public ERTD_File.PathType PathType
        {
            get;
            set;
        }
        public bool Exists
        {
            get;
            set;
        }
    }
}
