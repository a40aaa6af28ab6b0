using System;
using System.Collections.Generic;


namespace SELLELIN.valreNo.EditModel.Services
{
    /// <summary>
    /// Event data pairing a path with a dictionary of string values; the dictionary passed in is
    /// stored as is, not copied.
    /// </summary>
    public class DebugMapEventArgs : EventArgs
    {
        public string Path { get; private set; }
        public Dictionary<string, string> Values { get; private set; }


        public DebugMapEventArgs(string path, Dictionary<string, string> vals)
            : base()
        {
            this.Path = path;
            this.Values = vals;
        }


    }
}
