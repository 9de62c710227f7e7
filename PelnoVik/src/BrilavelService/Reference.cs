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
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:brilavel")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.Serializable()]
    public class HeaderLines : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string quoteNoField;
        
        private string claimNoField;
        
        private string custNameField;
        
        private string estimatorNameField;
        
        private string regoField;
        
        private string vehMakeField;
        
        private string vehModelField;
        
        private string vehModelNoField;
        
        private string vehSeriesField;
        
        private string vehBodyStyleField;
        
        private string vehColourField;
        
        private string vehTransmissionField;
        
        private string vehMonthField;
        
        private string vehYearField;
        
        private string vINNoField;
        
        private string localAppVersionField;
        
        /// <remarks/>
        public string QuoteNo {
            get {
                return this.quoteNoField;
            }
            set {
                this.quoteNoField = value;
                this.RaisePropertyChanged("QuoteNo");
            }
        }
        
        /// <remarks/>
        public string ClaimNo {
            get {
                return this.claimNoField;
            }
            set {
                this.claimNoField = value;
                this.RaisePropertyChanged("ClaimNo");
            }
        }
        
        /// <remarks/>
        public string CustName {
            get {
                return this.custNameField;
            }
            set {
                this.custNameField = value;
                this.RaisePropertyChanged("CustName");
            }
        }
        
        /// <remarks/>
        public string EstimatorName {
            get {
                return this.estimatorNameField;
            }
            set {
                this.estimatorNameField = value;
                this.RaisePropertyChanged("EstimatorName");
            }
        }
        
        /// <remarks/>
        public string Rego {
            get {
                return this.regoField;
            }
            set {
                this.regoField = value;
                this.RaisePropertyChanged("Rego");
            }
        }
        
        /// <remarks/>
        public string VehMake {
            get {
                return this.vehMakeField;
            }
            set {
                this.vehMakeField = value;
                this.RaisePropertyChanged("VehMake");
            }
        }
        
        /// <remarks/>
        public string VehModel {
            get {
                return this.vehModelField;
            }
            set {
                this.vehModelField = value;
                this.RaisePropertyChanged("VehModel");
            }
        }
        
        /// <remarks/>
        public string VehModelNo {
            get {
                return this.vehModelNoField;
            }
            set {
                this.vehModelNoField = value;
                this.RaisePropertyChanged("VehModelNo");
            }
        }
        
        /// <remarks/>
        public string VehSeries {
            get {
                return this.vehSeriesField;
            }
            set {
                this.vehSeriesField = value;
                this.RaisePropertyChanged("VehSeries");
            }
        }
        
        /// <remarks/>
        public string VehBodyStyle {
            get {
                return this.vehBodyStyleField;
            }
            set {
                this.vehBodyStyleField = value;
                this.RaisePropertyChanged("VehBodyStyle");
            }
        }
        
        /// <remarks/>
        public string VehColour {
            get {
                return this.vehColourField;
            }
            set {
                this.vehColourField = value;
                this.RaisePropertyChanged("VehColour");
            }
        }
        
        /// <remarks/>
        public string VehTransmission {
            get {
                return this.vehTransmissionField;
            }
            set {
                this.vehTransmissionField = value;
                this.RaisePropertyChanged("VehTransmission");
            }
        }
        
        /// <remarks/>
        public string VehMonth {
            get {
                return this.vehMonthField;
            }
            set {
                this.vehMonthField = value;
                this.RaisePropertyChanged("VehMonth");
            }
        }
        
        /// <remarks/>
        public string VehYear {
            get {
                return this.vehYearField;
            }
            set {
                this.vehYearField = value;
                this.RaisePropertyChanged("VehYear");
            }
        }
        
        /// <remarks/>
        public string VINNo {
            get {
                return this.vINNoField;
            }
            set {
                this.vINNoField = value;
                this.RaisePropertyChanged("VINNo");
            }
        }
        
        /// <remarks/>
        public string localAppVersion {
            get {
                return this.localAppVersionField;
            }
            set {
                this.localAppVersionField = value;
                this.RaisePropertyChanged("localAppVersion");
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
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:brilavel")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.Serializable()]
    public class DataLines : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string quoteNoField;
        
        private string addlQuoteNoField;
        
        private string lineNoField;
        
        private string lineQtyField;
        
        private string itemTypeField;
        
        private string descriptionField;
        
        private string partNRField;
        
        private string tradePriceField;
        
        /// <remarks/>
        public string QuoteNo {
            get {
                return this.quoteNoField;
            }
            set {
                this.quoteNoField = value;
                this.RaisePropertyChanged("QuoteNo");
            }
        }
        
        /// <remarks/>
        public string AddlQuoteNo {
            get {
                return this.addlQuoteNoField;
            }
            set {
                this.addlQuoteNoField = value;
                this.RaisePropertyChanged("AddlQuoteNo");
            }
        }
        
        /// <remarks/>
        public string LineNo {
            get {
                return this.lineNoField;
            }
            set {
                this.lineNoField = value;
                this.RaisePropertyChanged("LineNo");
            }
        }
        
        /// <remarks/>
        public string LineQty {
            get {
                return this.lineQtyField;
            }
            set {
                this.lineQtyField = value;
                this.RaisePropertyChanged("LineQty");
            }
        }
        
        /// <remarks/>
        public string ItemType {
            get {
                return this.itemTypeField;
            }
            set {
                this.itemTypeField = value;
                this.RaisePropertyChanged("ItemType");
            }
        }
        
        /// <remarks/>
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
                this.RaisePropertyChanged("Description");
            }
        }
        
        /// <remarks/>
        public string PartNR {
            get {
                return this.partNRField;
            }
            set {
                this.partNRField = value;
                this.RaisePropertyChanged("PartNR");
            }
        }
        
        /// <remarks/>
        public string TradePrice {
            get {
                return this.tradePriceField;
            }
            set {
                this.tradePriceField = value;
                this.RaisePropertyChanged("TradePrice");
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
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:brilavel")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.Serializable()]
    public class PriceUpdate : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string draftID_fPKField;
        
        private string draftItemID_fPKField;
        
        private string quoteNrField;
        
        private string lineNoField;
        
        private string qtyRequestedField;
        
        private string insPartNrField;
        
        private string insListPriceField;
        
        private string insMarkupField;
        
        private string partDescnField;
        
        /// <remarks/>
        public string draftID_fPK {
            get {
                return this.draftID_fPKField;
            }
            set {
                this.draftID_fPKField = value;
                this.RaisePropertyChanged("draftID_fPK");
            }
        }
        
        /// <remarks/>
        public string draftItemID_fPK {
            get {
                return this.draftItemID_fPKField;
            }
            set {
                this.draftItemID_fPKField = value;
                this.RaisePropertyChanged("draftItemID_fPK");
            }
        }
        
        /// <remarks/>
        public string quoteNr {
            get {
                return this.quoteNrField;
            }
            set {
                this.quoteNrField = value;
                this.RaisePropertyChanged("quoteNr");
            }
        }
        
        /// <remarks/>
        public string LineNo {
            get {
                return this.lineNoField;
            }
            set {
                this.lineNoField = value;
                this.RaisePropertyChanged("LineNo");
            }
        }
        
        /// <remarks/>
        public string QtyRequested {
            get {
                return this.qtyRequestedField;
            }
            set {
                this.qtyRequestedField = value;
                this.RaisePropertyChanged("QtyRequested");
            }
        }
        
        /// <remarks/>
        public string insPartNr {
            get {
                return this.insPartNrField;
            }
            set {
                this.insPartNrField = value;
                this.RaisePropertyChanged("insPartNr");
            }
        }
        
        /// <remarks/>
        public string insListPrice {
            get {
                return this.insListPriceField;
            }
            set {
                this.insListPriceField = value;
                this.RaisePropertyChanged("insListPrice");
            }
        }
        
        /// <remarks/>
        public string insMarkup {
            get {
                return this.insMarkupField;
            }
            set {
                this.insMarkupField = value;
                this.RaisePropertyChanged("insMarkup");
            }
        }
        
        /// <remarks/>
        public string partDescn {
            get {
                return this.partDescnField;
            }
            set {
                this.partDescnField = value;
                this.RaisePropertyChanged("partDescn");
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
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:brilavel")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.Serializable()]
    public class OrderData : object, System.ComponentModel.INotifyPropertyChanged {
        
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
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:brilavel")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.Serializable()]
    public class OrderData_V2 : object, System.ComponentModel.INotifyPropertyChanged {
        
        private PurchaseOrderHeader_V2[] pOHeaderLines_V2Field;
        
        private PurchaseOrderData_V2[] pODataLines_V2Field;
        
        /// <remarks/>
        public PurchaseOrderHeader_V2[] POHeaderLines_V2 {
            get {
                return this.pOHeaderLines_V2Field;
            }
            set {
                this.pOHeaderLines_V2Field = value;
                this.RaisePropertyChanged("POHeaderLines_V2");
            }
        }
        
        /// <remarks/>
        public PurchaseOrderData_V2[] PODataLines_V2 {
            get {
                return this.pODataLines_V2Field;
            }
            set {
                this.pODataLines_V2Field = value;
                this.RaisePropertyChanged("PODataLines_V2");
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
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:brilavel")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.Serializable()]
    public class PurchaseOrderHeader_V2 : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string poIDField;
        
        private string poNumberField;
        
        private string quoteNrField;
        
        private string poDateField;
        
        private string isCreditField;
        
        /// <remarks/>
        public string poID {
            get {
                return this.poIDField;
            }
            set {
                this.poIDField = value;
                this.RaisePropertyChanged("poID");
            }
        }
        
        /// <remarks/>
        public string poNumber {
            get {
                return this.poNumberField;
            }
            set {
                this.poNumberField = value;
                this.RaisePropertyChanged("poNumber");
            }
        }
        
        /// <remarks/>
        public string quoteNr {
            get {
                return this.quoteNrField;
            }
            set {
                this.quoteNrField = value;
                this.RaisePropertyChanged("quoteNr");
            }
        }
        
        /// <remarks/>
        public string poDate {
            get {
                return this.poDateField;
            }
            set {
                this.poDateField = value;
                this.RaisePropertyChanged("poDate");
            }
        }
        
        /// <remarks/>
        public string isCredit {
            get {
                return this.isCreditField;
            }
            set {
                this.isCreditField = value;
                this.RaisePropertyChanged("isCredit");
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
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:brilavel")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.Serializable()]
    public class PurchaseOrderData_V2 : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string poItemID_PKField;
        
        private string poIDField;
        
        private string poNumberField;
        
        private string quoteNrField;
        
        private string lineNoField;
        
        private string partNrField;
        
        private string supplierPartNrField;
        
        private string partDescnField;
        
        private string partCostField;
        
        private string partRetailField;
        
        private string qtyOrderedField;
        
        private string qtySuppliedField;
        
        private string qtyCreditedField;
        
        private string dateSentField;
        
        private string dateReceivedField;
        
        private string supplierInvNrField;
        
        private string supplierCreditNrField;
        
        /// <remarks/>
        public string poItemID_PK {
            get {
                return this.poItemID_PKField;
            }
            set {
                this.poItemID_PKField = value;
                this.RaisePropertyChanged("poItemID_PK");
            }
        }
        
        /// <remarks/>
        public string poID {
            get {
                return this.poIDField;
            }
            set {
                this.poIDField = value;
                this.RaisePropertyChanged("poID");
            }
        }
        
        /// <remarks/>
        public string poNumber {
            get {
                return this.poNumberField;
            }
            set {
                this.poNumberField = value;
                this.RaisePropertyChanged("poNumber");
            }
        }
        
        /// <remarks/>
        public string quoteNr {
            get {
                return this.quoteNrField;
            }
            set {
                this.quoteNrField = value;
                this.RaisePropertyChanged("quoteNr");
            }
        }
        
        /// <remarks/>
        public string LineNo {
            get {
                return this.lineNoField;
            }
            set {
                this.lineNoField = value;
                this.RaisePropertyChanged("LineNo");
            }
        }
        
        /// <remarks/>
        public string partNr {
            get {
                return this.partNrField;
            }
            set {
                this.partNrField = value;
                this.RaisePropertyChanged("partNr");
            }
        }
        
        /// <remarks/>
        public string supplierPartNr {
            get {
                return this.supplierPartNrField;
            }
            set {
                this.supplierPartNrField = value;
                this.RaisePropertyChanged("supplierPartNr");
            }
        }
        
        /// <remarks/>
        public string partDescn {
            get {
                return this.partDescnField;
            }
            set {
                this.partDescnField = value;
                this.RaisePropertyChanged("partDescn");
            }
        }
        
        /// <remarks/>
        public string partCost {
            get {
                return this.partCostField;
            }
            set {
                this.partCostField = value;
                this.RaisePropertyChanged("partCost");
            }
        }
        
        /// <remarks/>
        public string partRetail {
            get {
                return this.partRetailField;
            }
            set {
                this.partRetailField = value;
                this.RaisePropertyChanged("partRetail");
            }
        }
        
        /// <remarks/>
        public string qtyOrdered {
            get {
                return this.qtyOrderedField;
            }
            set {
                this.qtyOrderedField = value;
                this.RaisePropertyChanged("qtyOrdered");
            }
        }
        
        /// <remarks/>
        public string qtySupplied {
            get {
                return this.qtySuppliedField;
            }
            set {
                this.qtySuppliedField = value;
                this.RaisePropertyChanged("qtySupplied");
            }
        }
        
        /// <remarks/>
        public string qtyCredited {
            get {
                return this.qtyCreditedField;
            }
            set {
                this.qtyCreditedField = value;
                this.RaisePropertyChanged("qtyCredited");
            }
        }
        
        /// <remarks/>
        public string dateSent {
            get {
                return this.dateSentField;
            }
            set {
                this.dateSentField = value;
                this.RaisePropertyChanged("dateSent");
            }
        }
        
        /// <remarks/>
        public string dateReceived {
            get {
                return this.dateReceivedField;
            }
            set {
                this.dateReceivedField = value;
                this.RaisePropertyChanged("dateReceived");
            }
        }
        
        /// <remarks/>
        public string supplierInvNr {
            get {
                return this.supplierInvNrField;
            }
            set {
                this.supplierInvNrField = value;
                this.RaisePropertyChanged("supplierInvNr");
            }
        }
        
        /// <remarks/>
        public string supplierCreditNr {
            get {
                return this.supplierCreditNrField;
            }
            set {
                this.supplierCreditNrField = value;
                this.RaisePropertyChanged("supplierCreditNr");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:brilavel", ConfigurationName="BrilavelService.brilavelPortType")]
    public interface brilavelPortType {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#setupClient", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        bool setupClient(string clientId, string quotePackage, string quotePackageId, string dbDirectory, string imagesDirectory, string fileString, string startTime, string endTime);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#GetList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        string[] GetList(string ClientID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#ClearList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        bool ClearList(string ClientID, string[] QuoteNoList);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#SendData", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        int SendData(string ClientID, HeaderLines HeaderData, DataLines[] DataLines);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#GetConfig", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        ConfigData GetConfig(string ClientID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#UploadImage", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        bool UploadImage(string ClientID, int ImportID, string ImageContent);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#GetPurchaseOrders", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        OrderData GetPurchaseOrders(string ClientID, string QuoteNo);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#PurchaseOrderSynced", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        bool PurchaseOrderSynced(string ClientID, string QuoteNo);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#GetWaitingPurchaseOrderList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        string[] GetWaitingPurchaseOrderList(string ClientID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#SendErrorReport", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        bool SendErrorReport(string ClientID, string ErrorReport);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#IsSendErrorReport", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        bool IsSendErrorReport(string ClientID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#fetchAllPriceUpdates", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        PriceUpdate[] fetchAllPriceUpdates(string ClientID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#fetchSinglePriceUpdates", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        PriceUpdate[] fetchSinglePriceUpdates(string ClientID, string QuoteNo);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#verifyPartsUpdate", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        bool verifyPartsUpdate(string ClientID, int draftID, int draftItemID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#GetPurchaseOrders_V2", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        OrderData_V2 GetPurchaseOrders_V2(string ClientID, string QuoteNo);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#updateNewItemLineNo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        bool updateNewItemLineNo(string ClientID, string draftItemID, string NewLineNo);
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
