using System;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;

using System.Net.Sockets;


namespace SELLELIN.valreNo.EditModel
{
    namespace Adapters
    {
        /// <summary>
        /// Adapter for TCP endpoints.
        /// </summary>
        public class TCPAdapter : Adapter
        {
            #region Properties
            /// <summary>
            /// The type of the adapter.
            /// </summary>
            /// <returns>The type.</returns>
            public override string Type() { return "TCPAdapter"; }

            /// <summary>
            /// A new TCP adapter has no port of its own (0, not exported); its triggers and
            /// endpoints carry theirs.
            /// </summary>
            public const int DefaultPort = 0;

            #endregion

            #region Constructor
            /// <summary>
            /// Constructs a TCPAdapter with the specified project as its parent.
            /// </summary>
            /// <param name="project">The parent project.</param>
            public TCPAdapter(Project project)
                : base(project)
            {
                CommonInit();
            }

            /// <summary>
            /// Constructs a TCPAdapter with the specified project as its parent and using the given
            /// name, host and port.
            /// </summary>
            /// <param name="project">The parent project.</param>
            /// <param name="name">The name.</param>
            /// <param name="host">The host.</param>
            /// <param name="port">The port.</param>
            public TCPAdapter(Project project, string name, string host, int port)
                : base(project, name, host, port)
            {
                CommonInit();
            }

            /// <summary>
            /// Constructs a TCPAdapter with the specified project as its parent and filling it with 
            /// information from the config xml element.
            /// </summary>
            /// <param name="project">The parent project.</param>
            /// <param name="factory">The factory that initializes the adapter.</param>
            /// <param name="elem">The XML element with the configuration.</param>
            public TCPAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
                : base(project, factory, elem)
            {
                CommonInit();
            }

            /// <summary>
            /// TCP endpoints serve both directions, so the adapter is marked as input and output in
            /// every constructor.
            /// </summary>
            private void CommonInit() { InputAdapter = true; OutputAdapter = true; }

            public override XmlElement Export(XmlDocument doc)
            {
                XmlElement elem = base.Export(doc);
                // Type overwrites any value set by the base export and is what identifies this
                // adapter class when the config is read back.
                elem.SetAttribute("Type", Type());
                return elem;
            }

            /// <summary>
            /// True because each endpoint both sends and receives, unlike the input-only
            /// RESTWSAdapter.
            /// </summary>
            public override bool HasBiDirectionalEndpoints { get { return true; } }
            
            public override void CopySettings(Adapter adapter)
            {
                // The adapter adds no settings of its own, so only the base settings are copied.
                base.CopySettings(adapter);
            }
            #endregion
        }

    }

}
