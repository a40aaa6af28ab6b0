/*
 * Carries a user functoid event to handlers: the event type and functoid name are set at
 * construction and are read-only afterwards, since their setters are private.
 */
using System;
using System.Reflection.Emit;
using System.Xml;
using System.Xml.Schema;

using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using Formatting = Newtonsoft.Json.Formatting;

using SELLELIN.valreNo.EditModel.EvriRoUtils;


namespace SELLELIN.valreNo.EditModel
{
    public class UserFunctoidArgs : EventArgs
    {
        public UserFunctoidEventType Event { get; private set; }
        public string FunctoidName { get; private set; }

        public UserFunctoidArgs(UserFunctoidEventType et, string name)
        {
            Event = et;
            FunctoidName = name;
        }
    }
}
