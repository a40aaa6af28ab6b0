using System;
using System.IO;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using System.Xml.Serialization;

namespace tManagerRESTWebServiceClient
{
    /// <summary>
    /// WebHttpBehavior that honours [XmlSerializerFormat] under Mono, whose web formatter knows only
    /// DataContractSerializer (which cannot hold an XmlDocument, and reads the reply int in its own namespace).
    /// The body is written and the reply read with XmlSerializer, as .NET Framework does; the URI is still built by
    /// WebHttpBehavior's formatter from the template.
    /// </summary>
    class XmlSerializerWebHttpBehavior : WebHttpBehavior
    {
        protected override IClientMessageFormatter GetRequestClientFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            return new BodyFormatter(operationDescription, base.GetRequestClientFormatter(operationDescription, endpoint));
        }

        protected override IClientMessageFormatter GetReplyClientFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            return new BodyFormatter(operationDescription, base.GetReplyClientFormatter(operationDescription, endpoint));
        }

        class BodyFormatter : IClientMessageFormatter
        {
            readonly OperationDescription operation;
            readonly IClientMessageFormatter webFormatter;

            public BodyFormatter(OperationDescription operation, IClientMessageFormatter webFormatter)
            {
                this.operation = operation;
                this.webFormatter = webFormatter;
            }

            public Message SerializeRequest(MessageVersion messageVersion, object[] parameters)
            {
                // The body is the parameter that a URI cannot carry; the web formatter gets the others.
                MessagePartDescriptionCollection parts = operation.Messages[0].Body.Parts;
                for (int i = 0; i < parts.Count; i++)
                {
                    if (!new QueryStringConverter().CanConvert(parts[i].Type))
                    {
                        object[] uriValues = (object[])parameters.Clone();
                        uriValues[i] = null;
                        Message web = webFormatter.SerializeRequest(messageVersion, uriValues);

                        StringWriter text = new StringWriter();
                        new XmlSerializer(parts[i].Type).Serialize(text, parameters[i]);
                        XmlReader body = XmlReader.Create(new StringReader(text.ToString()));
                        body.MoveToContent();
                        Message request = Message.CreateMessage(messageVersion, null, body);
                        request.Headers.CopyHeadersFrom(web);
                        request.Properties.CopyProperties(web.Properties);
                        return request;
                    }
                }
                return webFormatter.SerializeRequest(messageVersion, parameters);
            }

            public object DeserializeReply(Message message, object[] parameters)
            {
                using (XmlDictionaryReader reader = message.GetReaderAtBodyContents())
                    return new XmlSerializer(operation.Messages[1].Body.ReturnValue.Type).Deserialize(reader);
            }
        }
    }
}
