/*
 * Immutable event arguments for a real-time diagnostic event, holding its integer ID,
 * RTDiagnosticEventType and message text, all set only through the constructor.
 */
using System;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.Appliance
{
    public class RTDiagnosticEventArgs : EventArgs
    {
        public int ID { get; private set; }
        public RTDiagnosticEventType EventType { get; private set; }
        public String EventMessage { get; private set; }

        public RTDiagnosticEventArgs(int id, RTDiagnosticEventType type, String msg)
        {
            ID = id;
            EventType = type;
            EventMessage = msg;
        }
    }
}
