using System;
using System.IO;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using System.Xml.Serialization;

namespace tManagerRESTWebService
{
    /// <summary>
    /// WebHttpBehavior that honours [XmlSerializerFormat] under Mono. Mono applies operation behaviours after
    /// endpoint behaviours, so the operation's XmlSerializerOperationBehavior replaced WebHttpBehavior's formatter
    /// with a SOAP one (which rejects the web request: "Action '' is not supported", and the fault for that cannot
    /// be written without a SOAP envelope: "The namespace '' is not defined"); and Mono's web formatter knows only
    /// DataContractSerializer, which cannot hold an XmlDocument. Bodies are read and written with XmlSerializer,
    /// as .NET Framework does; URI template values stay with WebHttpBehavior's formatter.
    /// </summary>
    class XmlSerializerWebHttpBehavior : WebHttpBehavior
    {
        public override void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
                operation.Behaviors.Remove<XmlSerializerOperationBehavior>();
            base.ApplyDispatchBehavior(endpoint, endpointDispatcher);
        }

        protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            return new BodyFormatter(operationDescription, base.GetRequestDispatchFormatter(operationDescription, endpoint));
        }

        protected override IDispatchMessageFormatter GetReplyDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            return new BodyFormatter(operationDescription, base.GetReplyDispatchFormatter(operationDescription, endpoint));
        }

        class BodyFormatter : IDispatchMessageFormatter
        {
            readonly OperationDescription operation;
            readonly IDispatchMessageFormatter webFormatter;

            public BodyFormatter(OperationDescription operation, IDispatchMessageFormatter webFormatter)
            {
                this.operation = operation;
                this.webFormatter = webFormatter;
            }

            public void DeserializeRequest(Message message, object[] parameters)
            {
                // The body is the parameter that a URI cannot carry; operations without one (GET) stay with the web formatter.
                MessagePartDescriptionCollection parts = operation.Messages[0].Body.Parts;
                for (int i = 0; i < parts.Count; i++)
                {
                    if (!new QueryStringConverter().CanConvert(parts[i].Type))
                    {
                        using (XmlDictionaryReader reader = message.GetReaderAtBodyContents())
                            parameters[i] = new XmlSerializer(parts[i].Type).Deserialize(reader);
                        return;
                    }
                }
                webFormatter.DeserializeRequest(message, parameters);
            }

            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
            {
                StringWriter text = new StringWriter();
                new XmlSerializer(operation.Messages[1].Body.ReturnValue.Type).Serialize(text, result);
                XmlReader body = XmlReader.Create(new StringReader(text.ToString()));
                body.MoveToContent();
                Message reply = Message.CreateMessage(messageVersion, null, body);
                reply.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Xml));
                return reply;
            }
        }
    }
}
