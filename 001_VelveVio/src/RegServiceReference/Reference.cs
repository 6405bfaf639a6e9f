namespace RegServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class VelveVioRegServiceClient : System.ServiceModel.ClientBase<IVelveVioRegService>, IVelveVioRegService {
        
        public VelveVioRegServiceClient() {
        }
        
        public VelveVioRegServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public VelveVioRegServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public VelveVioRegServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public VelveVioRegServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public bool IsServiceRunning() {
            return base.Channel.IsServiceRunning();
        }
        
        public string GetUpdatePackageUrl(string parameter) {
            return base.Channel.GetUpdatePackageUrl(parameter);
        }

        public string RegisterLicense(string parameter)
        {
            return base.Channel.RegisterLicense(parameter);
        }

    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="RegServiceReference.IVelveVioRegService")]
    public interface IVelveVioRegService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVelveVioRegService/IsServiceRunning", ReplyAction="http://tempuri.org/IVelveVioRegService/IsServiceRunningResponse")]
        bool IsServiceRunning();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVelveVioRegService/GetUpdatePackageUrl", ReplyAction="http://tempuri.org/IVelveVioRegService/GetUpdatePackageUrlResponse")]
        string GetUpdatePackageUrl(string parameter);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVelveVioRegService/RegisterLicense", ReplyAction="http://tempuri.org/IVelveVioRegService/RegisterLicenseResponse")]
        string RegisterLicense(string parameter);
    }
}
