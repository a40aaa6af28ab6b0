/*
 * Acts as a SOAP client proxy for the urn:RoboEngineService service, sending RPC-style calls over
 * HTTP through SoapHttpClientProtocol. Each operation has a blocking form and a Begin/End pair.
 * Both forms pass the arguments as an object array in parameter order, and the result comes back
 * as the single string in results[0]. Url starts at a localhost endpoint and has to be changed
 * before a call can reach another server, as CRoboEngine does.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System;

namespace RoboEngine
{
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RoboEngineServiceSoap", Namespace="urn:RoboEngineService")]
    public class RoboEngineService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public RoboEngineService() {
            // Default endpoint, used only when the caller does not set Url afterwards.
            this.Url = "http://localhost/RoboEngine/RoboEngine.dll?Handler=Default";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("#Search", RequestNamespace="urn:RoboEngineService", ResponseNamespace="urn:RoboEngineService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string Search(string bsProject, string bsSentence) {
            // Invoke looks up this class's method by the name "Search" to read its SOAP
            // attributes, so the string and the method name must stay the same.
            object[] results = this.Invoke("Search", new object[] {
                        bsProject,
                        bsSentence});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSearch(string bsProject, string bsSentence, System.AsyncCallback callback, object asyncState) {
            // This returns without waiting; the reply is read by passing the returned IAsyncResult
            // to EndSearch.
            return this.BeginInvoke("Search", new object[] {
                        bsProject,
                        bsSentence}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndSearch(System.IAsyncResult asyncResult) {
            // EndInvoke waits for the call to finish and throws any fault the call produced.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("#RoboWindow", RequestNamespace="urn:RoboEngineService", ResponseNamespace="urn:RoboEngineService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string RoboWindow(string bsType, string bsData, string bsData2) {
            // The three arguments are sent in this order, matching the order of the RPC
            // parameters.
            object[] results = this.Invoke("RoboWindow", new object[] {
                        bsType,
                        bsData,
                        bsData2});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRoboWindow(string bsType, string bsData, string bsData2, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RoboWindow", new object[] {
                        bsType,
                        bsData,
                        bsData2}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndRoboWindow(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}
