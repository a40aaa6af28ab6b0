using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Xml;

namespace tManagerRESTWebServiceClient
{
    /// <summary>
    /// The Program class builds its WebChannelFactory from this contract, so the route and formats
    /// here decide what goes on the wire.
    /// </summary>
    [ServiceContract]
    interface IRESTWebService
    {
        // The UriTemplate contains the method parameters (which are all strings in this case).
        // Each parameter will be available in the backend REST Web Service host application,
        // so choose descriptive names.
        //
        // Also, XmlDocument generic XML is used here, that's what will be passed back and forth from
        // the RESTful web service
        [OperationContract]
        [XmlSerializerFormat]
        [WebInvoke(Method = "POST", UriTemplate = "/Transaction/Password={password}&Project={project}&Adapter={adapter}&Trigger={trigger}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml)]
        int TriggerTransaction(String password, String project, String adapter, String trigger, XmlDocument xmlData);
    }
}
