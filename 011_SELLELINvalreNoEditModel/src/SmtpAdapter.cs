using System;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel;
using System.Xml;

using System.Net.Sockets;


namespace SELLELIN.valreNo.EditModel
{
    namespace Adapters
    {
        /// <summary>
        /// Adapter for SMTP endpoints.
        /// </summary>
        public class SmtpAdapter : Adapter
        {

            public override string Type() { return "SmtpAdapter"; }

            public bool NotificationOnly;
            #region Constructor

            /// <summary>
            /// Constructs a SmtpAdapter with the specified project as its parent.
            /// </summary>
            /// <param name="project">The parent project.</param>
            public SmtpAdapter(Project project, bool bNotificationOnly) : base(project)
            {
                NotificationOnly = bNotificationOnly;
                CommonInit();
            }

            /// <summary>
            /// Constructs a SmtpAdapter with the specified project as its parent and filling it with 
            /// information from the config xml element.
            /// </summary>
            /// <param name="project">The parent project.</param>
            /// <param name="factory">The factory that initializes the adapter.</param>
            /// <param name="elem">The XML element with the configuration.</param>
            public SmtpAdapter(Project project, IConfigObjectFactory factory, XmlElement elem) : base(project, factory, elem)

            {
                // An absent attribute leaves NotificationOnly false, so older configs load as a
                // full input and output adapter.
                string attributeValue = elem.GetAttribute("NotificationOnly");
                if (!string.IsNullOrEmpty(attributeValue))
                {
                    // bool.Parse throws FormatException on any text other than True or False, so a
                    // malformed value stops loading.
                    NotificationOnly = bool.Parse(attributeValue);
                }
                // CommonInit runs after NotificationOnly is read because it derives InputAdapter
                // from that flag.
                CommonInit();
            }

            private void CommonInit()
            {
                // A notification-only adapter can only send, so it never offers input endpoints.
                if(NotificationOnly)
                {
                    InputAdapter = false;
                }
                else
                {
                    InputAdapter = true;
                }

                OutputAdapter = true;
            }

            public override XmlElement Export(XmlDocument doc)
            {
                XmlElement elem = base.Export(doc);
                elem.SetAttribute("Type", Type());
                elem.SetAttribute("NotificationOnly", NotificationOnly.ToString());
                return elem;
            }

            public override void CopySettings(Adapter adapter)
            {
                base.CopySettings(adapter);
                // A hard cast, so passing another adapter type throws InvalidCastException after
                // the base settings are copied.
                SmtpAdapter smtpAdapter = (SmtpAdapter)adapter;
                NotificationOnly = smtpAdapter.NotificationOnly;
            }

            #endregion
        }

    }

}
