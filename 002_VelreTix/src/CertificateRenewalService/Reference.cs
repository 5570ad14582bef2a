namespace VelreTix.CertificateRenewalService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CertificateRenewalService.CertificateRenewalSoap")]
    public interface CertificateRenewalSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/Authenticate", ReplyAction="*")]
        AuthenticateResponse Authenticate(AuthenticateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetCertificate", ReplyAction="*")]
        GetCertificateResponse GetCertificate(GetCertificateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/RegisterNewCertificateToActivId", ReplyAction="*")]
        RegisterNewCertificateToActivIdResponse RegisterNewCertificateToActivId(RegisterNewCertificateToActivIdRequest request);
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="HttpStatusCode", Namespace="http://tempuri.org/")]
    public enum HttpStatusCode {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Continue,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SwitchingProtocols,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OK,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Created,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Accepted,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NonAuthoritativeInformation,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoContent,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ResetContent,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PartialContent,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MultipleChoices,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ambiguous,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MovedPermanently,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Moved,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Found,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Redirect,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SeeOther,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RedirectMethod,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotModified,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UseProxy,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unused,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TemporaryRedirect,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RedirectKeepVerb,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BadRequest,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unauthorized,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PaymentRequired,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Forbidden,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotFound,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MethodNotAllowed,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotAcceptable,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProxyAuthenticationRequired,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestTimeout,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Conflict,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Gone,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LengthRequired,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PreconditionFailed,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestEntityTooLarge,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestUriTooLong,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnsupportedMediaType,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestedRangeNotSatisfiable,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExpectationFailed,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeRequired,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InternalServerError,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotImplemented,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BadGateway,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceUnavailable,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GatewayTimeout,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        HttpVersionNotSupported,
    }
}
