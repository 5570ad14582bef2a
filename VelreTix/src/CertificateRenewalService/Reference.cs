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
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class AuthenticateRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="Authenticate", Namespace="http://tempuri.org/", Order=0)]
        public VelreTix.CertificateRenewalService.AuthenticateRequestBody Body;
        
        public AuthenticateRequest() {
        }
        
        public AuthenticateRequest(VelreTix.CertificateRenewalService.AuthenticateRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class AuthenticateRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] certificate;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public byte[] signature;
        
        public AuthenticateRequestBody() {
        }
        
        public AuthenticateRequestBody(byte[] certificate, byte[] signature) {
            this.certificate = certificate;
            this.signature = signature;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class AuthenticateResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AuthenticateResponse", Namespace="http://tempuri.org/", Order=0)]
        public VelreTix.CertificateRenewalService.AuthenticateResponseBody Body;
        
        public AuthenticateResponse() {
        }
        
        public AuthenticateResponse(VelreTix.CertificateRenewalService.AuthenticateResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class AuthenticateResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public VelreTix.CertificateRenewalService.HttpStatusCode AuthenticateResult;
        
        public AuthenticateResponseBody() {
        }
        
        public AuthenticateResponseBody(VelreTix.CertificateRenewalService.HttpStatusCode AuthenticateResult) {
            this.AuthenticateResult = AuthenticateResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetCertificateRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetCertificate", Namespace="http://tempuri.org/", Order=0)]
        public VelreTix.CertificateRenewalService.GetCertificateRequestBody Body;
        
        public GetCertificateRequest() {
        }
        
        public GetCertificateRequest(VelreTix.CertificateRenewalService.GetCertificateRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetCertificateRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] certificate;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public byte[] signature;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string csr;
        
        public GetCertificateRequestBody() {
        }
        
        public GetCertificateRequestBody(byte[] certificate, byte[] signature, string csr) {
            this.certificate = certificate;
            this.signature = signature;
            this.csr = csr;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetCertificateResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetCertificateResponse", Namespace="http://tempuri.org/", Order=0)]
        public VelreTix.CertificateRenewalService.GetCertificateResponseBody Body;
        
        public GetCertificateResponse() {
        }
        
        public GetCertificateResponse(VelreTix.CertificateRenewalService.GetCertificateResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetCertificateResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string GetCertificateResult;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public VelreTix.CertificateRenewalService.HttpStatusCode status;
        
        public GetCertificateResponseBody() {
        }
        
        public GetCertificateResponseBody(string GetCertificateResult, VelreTix.CertificateRenewalService.HttpStatusCode status) {
            this.GetCertificateResult = GetCertificateResult;
            this.status = status;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RegisterNewCertificateToActivIdRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RegisterNewCertificateToActivId", Namespace="http://tempuri.org/", Order=0)]
        public VelreTix.CertificateRenewalService.RegisterNewCertificateToActivIdRequestBody Body;
        
        public RegisterNewCertificateToActivIdRequest() {
        }
        
        public RegisterNewCertificateToActivIdRequest(VelreTix.CertificateRenewalService.RegisterNewCertificateToActivIdRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class RegisterNewCertificateToActivIdRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] newCertificate;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public byte[] oldCertificate;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public byte[] signature;
        
        public RegisterNewCertificateToActivIdRequestBody() {
        }
        
        public RegisterNewCertificateToActivIdRequestBody(byte[] newCertificate, byte[] oldCertificate, byte[] signature) {
            this.newCertificate = newCertificate;
            this.oldCertificate = oldCertificate;
            this.signature = signature;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RegisterNewCertificateToActivIdResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RegisterNewCertificateToActivIdResponse", Namespace="http://tempuri.org/", Order=0)]
        public VelreTix.CertificateRenewalService.RegisterNewCertificateToActivIdResponseBody Body;
        
        public RegisterNewCertificateToActivIdResponse() {
        }
        
        public RegisterNewCertificateToActivIdResponse(VelreTix.CertificateRenewalService.RegisterNewCertificateToActivIdResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class RegisterNewCertificateToActivIdResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public VelreTix.CertificateRenewalService.HttpStatusCode RegisterNewCertificateToActivIdResult;
        
        public RegisterNewCertificateToActivIdResponseBody() {
        }
        
        public RegisterNewCertificateToActivIdResponseBody(VelreTix.CertificateRenewalService.HttpStatusCode RegisterNewCertificateToActivIdResult) {
            this.RegisterNewCertificateToActivIdResult = RegisterNewCertificateToActivIdResult;
        }
    }
}
