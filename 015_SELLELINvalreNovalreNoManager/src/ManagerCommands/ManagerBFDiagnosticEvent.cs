/*
 * Routes diagnostic events to callbacks held in a static table keyed by an int id, shared by all
 * instances. Execute looks up the listener whose id equals the event's CmdId and calls it with the
 * event's Type and Message.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using System;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    [Serializable]
    public class ManagerBFDiagnosticEvent : BFDiagnosticEvent
    {
        public ManagerBFDiagnosticEvent(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            Action<BFDiagnosticEventType, string> listener;
            if (_listeners.TryGetValue(CmdId, out listener))
            {
                // An event with no listener registered under its CmdId is dropped, and Success is
                // still returned.
                listener(Type, Message);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        public static void SubscribeListener(int id, Action<BFDiagnosticEventType, string> action)
        {
            // Dictionary.Add throws ArgumentException if the id is already subscribed, so
            // unsubscribe first to replace a listener.
            _listeners.Add(id, action);
        }

        public static bool UnsubscribeListener(int id)
        {
            // Returns false when no listener was registered under the id.
            return _listeners.Remove(id);
        }

        private static Dictionary<int, Action<BFDiagnosticEventType, string>> _listeners =
            new Dictionary<int, Action<BFDiagnosticEventType, string>>();
    }
}
