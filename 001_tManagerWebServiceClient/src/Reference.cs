/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="BasicHttpBinding_tManagerWebService", Namespace="http://sellelin.tmanager")]
public class tManagerWebService : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    private System.Threading.SendOrPostCallback SendTriggerDataOperationCompleted;
    
    /// <remarks/>
    public event SendTriggerDataCompletedEventHandler SendTriggerDataCompleted;
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sellelin.tmanager/tManagerWebService/SendTriggerData", RequestNamespace="http://sellelin.tmanager", ResponseNamespace="http://sellelin.tmanager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public void SendTriggerData([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strTriggerPath, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string xml, out int SendTriggerDataResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool SendTriggerDataResultSpecified) {
        object[] results = this.Invoke("SendTriggerData", new object[] {
                    strTriggerPath,
                    xml});
        SendTriggerDataResult = ((int)(results[0]));
        SendTriggerDataResultSpecified = ((bool)(results[1]));
    }
    
    /// <remarks/>
    public System.IAsyncResult BeginSendTriggerData(string strTriggerPath, string xml, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("SendTriggerData", new object[] {
                    strTriggerPath,
                    xml}, callback, asyncState);
    }
    
    /// <remarks/>
    public void EndSendTriggerData(System.IAsyncResult asyncResult, out int SendTriggerDataResult, out bool SendTriggerDataResultSpecified) {
        object[] results = this.EndInvoke(asyncResult);
        SendTriggerDataResult = ((int)(results[0]));
        SendTriggerDataResultSpecified = ((bool)(results[1]));
    }
    
    /// <remarks/>
    public void SendTriggerDataAsync(string strTriggerPath, string xml) {
        this.SendTriggerDataAsync(strTriggerPath, xml, null);
    }
    
    /// <remarks/>
    public void SendTriggerDataAsync(string strTriggerPath, string xml, object userState) {
        if ((this.SendTriggerDataOperationCompleted == null)) {
            this.SendTriggerDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendTriggerDataOperationCompleted);
        }
        this.InvokeAsync("SendTriggerData", new object[] {
                    strTriggerPath,
                    xml}, this.SendTriggerDataOperationCompleted, userState);
    }
    
    private void OnSendTriggerDataOperationCompleted(object arg) {
        if ((this.SendTriggerDataCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.SendTriggerDataCompleted(this, new SendTriggerDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <remarks/>
    public new void CancelAsync(object userState) {
        base.CancelAsync(userState);
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
public delegate void SendTriggerDataCompletedEventHandler(object sender, SendTriggerDataCompletedEventArgs e);

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class SendTriggerDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal SendTriggerDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    /// <remarks/>
    public int SendTriggerDataResult {
        get {
            this.RaiseExceptionIfNecessary();
            return ((int)(this.results[0]));
        }
    }
    
    /// <remarks/>
    public bool SendTriggerDataResultSpecified {
        get {
            this.RaiseExceptionIfNecessary();
            return ((bool)(this.results[1]));
        }
    }
}
