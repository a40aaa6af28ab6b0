using System;
using System.Xml;                                                                   // for: XmlElement
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel
{
    namespace Adapters
    {
        /// <summary>
        /// Public class representing a Trigger for REST Web Service input adapter(s).
        /// </summary>
        /// <seealso cref="Trigger"/>
        public class RESTWSTrigger : Trigger
        {
#region Properties
            /// <summary>
            /// The Password.
            /// </summary>
            public string Password
            {
                get { return password; }
                set { password = value; }
            }

#endregion Properties

#region Interface functions
            /// <summary>
            /// Gets the adapter type.
            /// </summary>
            /// <returns>AdapterType No enum.</returns>
            override public AdapterType GetAdapterType()
            {
                return AdapterType.Application;
            }

            /// <summary>
            /// Gets the trigger type.
            /// </summary>
            /// <returns>Trigger type as string.</returns>
            override public string GetTriggerType()
            {
                // This string must match the Type attribute written by Export, so both must change
                // together.
                return "RESTWSTrigger";
            }

#endregion Interface functions

#region Member variables
            /// <summary>
            /// Password.
            /// </summary>
            string password = "";
#endregion Member variables

#region Constructors
            /// <summary>
            /// Initializes a new instance of the Class.
            /// <para>
            /// Use this constructor, if a new 'RESTWSTrigger' object have to be initialized from scratch with default values
            /// .
            /// </para>
            /// </summary>
            /// <param name="parent">The parent Adapter to use for this trigger'</param>
            public RESTWSTrigger(Adapter parent) : base(parent)
            {
            }


            /// <summary>
            /// Initializes a new instance of the Class.  
            /// <para>
            /// Use this constructor, if a new 'RESTWSTrigger' object have to be initialized with values from existing XML element ('<Trigger ../>').
            /// </para>
            /// </summary>
            /// <param name="parent">The parent Adapter to use for this trigger'</param>
            /// <param name="elem">Existing XML element (content).</param>
            /// <param name="factory">Configuration object factory.</param>
            public RESTWSTrigger(Adapter parent, XmlElement elem, IConfigObjectFactory factory) : base(parent, elem, factory)
            {
                // A missing Password attribute reads as an empty string, matching the default of a
                // trigger built from scratch.
                password = elem.GetAttribute("Password");
            }
#endregion Constructors

#region Transformation functions
            /// <summary>
            /// Exports this trigger to the Xml config.
            /// </summary>
            /// <seealso cref="ConfigObject.Export"/>
            public override XmlElement Export(string elemName, XmlDocument doc)
            {
                XmlElement elem = base.Export(elemName, doc);
                elem.SetAttribute("Type", "RESTWSTrigger");
                // Written as plain text, unlike the SMTP endpoint which encodes its password as
                // Base64.
                elem.SetAttribute("Password", password);
                return elem;
            }
#endregion Transformation functions

#region Task class functions
            /// <summary>
            /// Copies the settings of the given trigger into this trigger.
            /// </summary>
            /// <param name="t">The trigger to copy the settings from.</param>
            /// <seealso cref="Trigger.CopySettings"/>
            public override void CopySettings(Trigger t)
            {
                base.CopySettings(t);
                // A trigger of another type makes the cast yield null, so the next line throws
                // NullReferenceException after the base settings are already copied.
                RESTWSTrigger ctrFwdTrg = t as RESTWSTrigger;
                password = ctrFwdTrg.Password;
            }
#endregion Task class functions

            /// <summary>
            /// Indicates if the given schema type is understood by this middleware module.
            /// </summary>
            /// <param name="schemaType"></param>
            /// <returns></returns>
            public override bool IsSchemaTypeCompatible(SchemaType schemaType)
            {
                // ASCII and Binary are refused here, although the REST client endpoints accept
                // ASCII.
                if ((schemaType == SchemaType.XML) ||
                    (schemaType == SchemaType.JSON))
                {
                    return true;
                }
                return false;
            }
        }
    }
}
