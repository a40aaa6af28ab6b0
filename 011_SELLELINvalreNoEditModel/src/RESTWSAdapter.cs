#if !CONFIGCHECKERCONSOLE
using System;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;
using System.Net.Sockets;

namespace SELLELIN.valreNo.EditModel
{
    namespace Adapters
    {
        /// <summary>
        /// Adapter for RESTListner
        /// </summary>
        public class RESTWSAdapter : Adapter
        {
            #region Properties
            /// <summary>
            /// The type of the adapter.
            /// </summary>
            /// <returns>The type.</returns>
            public override string Type() { return "RESTWSAdapter"; }

            #endregion

            #region Constructor
            /// <summary>
            /// Constructs a RESTWSAdapter with the specified project as its parent.
            /// </summary>
            /// <param name="project">The parent project.</param>
            public RESTWSAdapter(Project project)
                : base(project)
            {
                CommonInit();
            }

            /// <summary>
            /// Constructs a RESTWSAdapter with the specified project as its parent and using the given
            /// name, host and port.
            /// </summary>
            /// <param name="project">The parent project.</param>
            /// <param name="name">The name.</param>
            /// <param name="host">The host.</param>
            /// <param name="port">The port.</param>
            public RESTWSAdapter(Project project, string name, string host, int port)
                : base(project, name, host, port)
            {
                CommonInit();
            }

           /// <summary>
            /// Constructs a RESTWSAdapter with the specified project as its parent and filling it with 
            /// information from the config xml element.
            /// </summary>
            /// <param name="project">The parent project.</param>
            /// <param name="factory">The factory that initializes the adapter.</param>
            /// <param name="elem">The XML element with the configuration.</param>
            public RESTWSAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
                : base(project, factory, elem)
            {
                CommonInit();
            }

            private void CommonInit() { InputAdapter = true; }

            public override XmlElement Export(XmlDocument doc)
            {
                XmlElement elem = base.Export(doc);
                elem.SetAttribute("Type", Type());
                return elem;
            }

            public override bool HasBiDirectionalEndpoints { get { return false; } }
            
            public override void CopySettings(Adapter adapter)
            {
                base.CopySettings(adapter);
            }
            #endregion
        }
    }
}
#endif
