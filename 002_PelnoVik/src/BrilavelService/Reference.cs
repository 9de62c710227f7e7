namespace PelnoVik.BrilavelService {
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:brilavel")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.Serializable()]
    public class ConfigData : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string configIDField;
        
        private string configPathField;
        
        private string reserveSetting1Field;
        
        private string reserveSetting2Field;
        
        private string reserveSetting3Field;
        
        private string reserveSetting4Field;
        
        private string reserveSetting5Field;
        
        private string configIntervalPeakField;
        
        private string configIntervalOffField;
        
        private string configPeakStartField;
        
        private string configPeakEndField;
        
        /// <remarks/>
        public string ConfigID {
            get {
                return this.configIDField;
            }
            set {
                this.configIDField = value;
                this.RaisePropertyChanged("ConfigID");
            }
        }
        
        /// <remarks/>
        public string ConfigPath {
            get {
                return this.configPathField;
            }
            set {
                this.configPathField = value;
                this.RaisePropertyChanged("ConfigPath");
            }
        }
        
        /// <remarks/>
        public string ReserveSetting1 {
            get {
                return this.reserveSetting1Field;
            }
            set {
                this.reserveSetting1Field = value;
                this.RaisePropertyChanged("ReserveSetting1");
            }
        }
        
        /// <remarks/>
        public string ReserveSetting2 {
            get {
                return this.reserveSetting2Field;
            }
            set {
                this.reserveSetting2Field = value;
                this.RaisePropertyChanged("ReserveSetting2");
            }
        }
        
        /// <remarks/>
        public string ReserveSetting3 {
            get {
                return this.reserveSetting3Field;
            }
            set {
                this.reserveSetting3Field = value;
                this.RaisePropertyChanged("ReserveSetting3");
            }
        }
        
        /// <remarks/>
        public string ReserveSetting4 {
            get {
                return this.reserveSetting4Field;
            }
            set {
                this.reserveSetting4Field = value;
                this.RaisePropertyChanged("ReserveSetting4");
            }
        }
        
        /// <remarks/>
        public string ReserveSetting5 {
            get {
                return this.reserveSetting5Field;
            }
            set {
                this.reserveSetting5Field = value;
                this.RaisePropertyChanged("ReserveSetting5");
            }
        }
        
        /// <remarks/>
        public string ConfigIntervalPeak {
            get {
                return this.configIntervalPeakField;
            }
            set {
                this.configIntervalPeakField = value;
                this.RaisePropertyChanged("ConfigIntervalPeak");
            }
        }
        
        /// <remarks/>
        public string ConfigIntervalOff {
            get {
                return this.configIntervalOffField;
            }
            set {
                this.configIntervalOffField = value;
                this.RaisePropertyChanged("ConfigIntervalOff");
            }
        }
        
        /// <remarks/>
        public string ConfigPeakStart {
            get {
                return this.configPeakStartField;
            }
            set {
                this.configPeakStartField = value;
                this.RaisePropertyChanged("ConfigPeakStart");
            }
        }
        
        /// <remarks/>
        public string ConfigPeakEnd {
            get {
                return this.configPeakEndField;
            }
            set {
                this.configPeakEndField = value;
                this.RaisePropertyChanged("ConfigPeakEnd");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class brilavelPortTypeClient : System.ServiceModel.ClientBase<brilavelPortType>, brilavelPortType {
        
        public brilavelPortTypeClient() {
        }
        
        public brilavelPortTypeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public brilavelPortTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public brilavelPortTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public brilavelPortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public bool setupClient(string clientId, string quotePackage, string quotePackageId, string dbDirectory, string imagesDirectory, string fileString, string startTime, string endTime) {
            return base.Channel.setupClient(clientId, quotePackage, quotePackageId, dbDirectory, imagesDirectory, fileString, startTime, endTime);
        }
        
        public string[] GetList(string ClientID) {
            return base.Channel.GetList(ClientID);
        }
        
        public bool ClearList(string ClientID, string[] QuoteNoList) {
            return base.Channel.ClearList(ClientID, QuoteNoList);
        }
        
        public int SendData(string ClientID, HeaderLines HeaderData, DataLines[] DataLines) {
            return base.Channel.SendData(ClientID, HeaderData, DataLines);
        }
        
        public ConfigData GetConfig(string ClientID) {
            return base.Channel.GetConfig(ClientID);
        }
        
        public bool UploadImage(string ClientID, int ImportID, string ImageContent) {
            return base.Channel.UploadImage(ClientID, ImportID, ImageContent);
        }
        
        public OrderData GetPurchaseOrders(string ClientID, string QuoteNo) {
            return base.Channel.GetPurchaseOrders(ClientID, QuoteNo);
        }
        
        public bool PurchaseOrderSynced(string ClientID, string QuoteNo) {
            return base.Channel.PurchaseOrderSynced(ClientID, QuoteNo);
        }
        
        public string[] GetWaitingPurchaseOrderList(string ClientID) {
            return base.Channel.GetWaitingPurchaseOrderList(ClientID);
        }
        
        public bool SendErrorReport(string ClientID, string ErrorReport) {
            return base.Channel.SendErrorReport(ClientID, ErrorReport);
        }
        
        public bool IsSendErrorReport(string ClientID) {
            return base.Channel.IsSendErrorReport(ClientID);
        }
        
        public PriceUpdate[] fetchAllPriceUpdates(string ClientID) {
            return base.Channel.fetchAllPriceUpdates(ClientID);
        }
        
        public PriceUpdate[] fetchSinglePriceUpdates(string ClientID, string QuoteNo) {
            return base.Channel.fetchSinglePriceUpdates(ClientID, QuoteNo);
        }
        
        public bool verifyPartsUpdate(string ClientID, int draftID, int draftItemID) {
            return base.Channel.verifyPartsUpdate(ClientID, draftID, draftItemID);
        }
        
        public OrderData_V2 GetPurchaseOrders_V2(string ClientID, string QuoteNo) {
            return base.Channel.GetPurchaseOrders_V2(ClientID, QuoteNo);
        }
        
        public bool updateNewItemLineNo(string ClientID, string draftItemID, string NewLineNo) {
            return base.Channel.updateNewItemLineNo(ClientID, draftItemID, NewLineNo);
        }
    }
}
