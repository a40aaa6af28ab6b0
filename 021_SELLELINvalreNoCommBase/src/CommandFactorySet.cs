using System;
using System.Collections.Generic;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// The Command factory contains creates instances of each of the command and responses using the
    /// constructors that take an Xml element as a parameter.  Note that each class also has a constructor
    /// that takes no parameters for use when creating the corresponding new messages.  In order
    /// to avoid a dependency between IXmlElement and a specific XML parser (XmlReader/XmlWriter),
    /// we use xml factory classes.  These classes are also helpful for unit testing.
    /// </summary>
    public class CommandFactorySet
    {
        private List<ICommandFactory> factories;

        /// <summary>
        /// Create a command factory set from a list of factories
        /// </summary>
        /// <param name="factories">this command factory will be used to create a command whenc CreateCommand is called</param>
        public CommandFactorySet(List<ICommandFactory> factories)
        {
            this.factories = factories;
        }



        /// <summary>
        /// Create a command instance of the correct type by processing the XML element.  The type of
        /// the command created is specified by the type attribute of the element or one of the
        /// element's parents.
        /// </summary>
        /// <param name="elem">the XML data to process</param>
        /// <returns>the new command</returns>
        /// <exception cref="ConfigException">This excpetion will be thrown if the type of the command is unknown.</exception>
        public Command CreateCommand(IXmlElement elem)
        {
            // Factories are tried in list order, and the first non-null result wins. Order matters
            // when two factories accept the same type.
            foreach (ICommandFactory factory in factories)
            {
                Command cmd = factory.CreateCommand(elem, this);
                if (cmd != null)
                {
                    return cmd;
                }
            }

            // Reached only when every factory returns null. The message shows the element's own
            // Type attribute, which may be empty if the type sits on a parent.
            throw new ConfigException ("Unknown command type: " + elem.GetAttribute("Type"));
        }

        /// <summary>
        /// Create a CommandResponse instance of the correct type by processing the XML element.  The type of
        /// the command created is specified by the type attribute of the element or one of the
        /// element's parents.
        /// </summary>
        /// <param name="elem">the XML data to process</param>
        /// <returns>the new response</returns>
        /// <exception cref="ConfigException">This excpetion will be thrown if the type of the response is unknown.</exception>
        public CommandResponse CreateCommandResponse(IXmlElement elem)
        {
            // Responses are resolved the same first-match way as commands.
            foreach (ICommandFactory factory in factories)
            {
                CommandResponse response = factory.CreateCommandResponse(elem, this);
                if (response != null)
                {
                    return response;
                }
            }

            throw new ConfigException("Unknown response type: " + elem.GetAttribute("Type"));
        }
    }
}
