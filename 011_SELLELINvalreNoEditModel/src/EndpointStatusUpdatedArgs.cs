/*
 * Event data that carries the path whose endpoint status was updated.
 */
using System;

namespace SELLELIN.valreNo.EditModel
{
    public class EndpointStatusUpdatedArgs : EventArgs
    {
        public string Path { get; private set; }

        public EndpointStatusUpdatedArgs(string path)
        {
            Path = path;
        }
    }
}
