namespace VelreTix.SignatureService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://ib.signservice.example/", ConfigurationName="SignatureService.WsJallevanSign")]
    public interface WsJallevanSign {
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="http://ib.signservice.example/WsJallevanSign/signRequest", ReplyAction="http://ib.signservice.example/WsJallevanSign/signResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(signResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(sign))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        signResponse1 sign(signRequest request);
    }
}
