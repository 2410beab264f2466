namespace MeldaRix.Services.WasabiWS {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://meldarix.com/wasabi/1.0")]
    public partial class AccountInfo {
        
        private string accountIDField;
        
        private string companyNameField;
        
        private string subdomainField;
        
        /// <remarks/>
        public string AccountID {
            get {
                return this.accountIDField;
            }
            set {
                this.accountIDField = value;
            }
        }
        
        /// <remarks/>
        public string CompanyName {
            get {
                return this.companyNameField;
            }
            set {
                this.companyNameField = value;
            }
        }
        
        /// <remarks/>
        public string Subdomain {
            get {
                return this.subdomainField;
            }
            set {
                this.subdomainField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://meldarix.com/wasabi/1.0")]
    public partial class OpenFileInformation {
        
        private bool isFolderField;
        
        private DirectoryEntry itemField;
        
        private string magellanTokenField;
        
        private string prepXmlField;
        
        private string downloadLogInfoField;
        
        private DirectoryEntry[] childrenField;
        
        /// <remarks/>
        public bool IsFolder {
            get {
                return this.isFolderField;
            }
            set {
                this.isFolderField = value;
            }
        }
        
        /// <remarks/>
        public DirectoryEntry Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        public string MagellanToken {
            get {
                return this.magellanTokenField;
            }
            set {
                this.magellanTokenField = value;
            }
        }
        
        /// <remarks/>
        public string PrepXml {
            get {
                return this.prepXmlField;
            }
            set {
                this.prepXmlField = value;
            }
        }
        
        /// <remarks/>
        public string DownloadLogInfo {
            get {
                return this.downloadLogInfoField;
            }
            set {
                this.downloadLogInfoField = value;
            }
        }
        
        /// <remarks/>
        public DirectoryEntry[] Children {
            get {
                return this.childrenField;
            }
            set {
                this.childrenField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://meldarix.com/wasabi/1.0")]
    public partial class DirectoryEntry {
        
        private string typeField;
        
        private string idField;
        
        private string parentIDField;
        
        private string relPathField;
        
        private string fileNameField;
        
        private string nameField;
        
        private long sizeBytesField;
        
        private long uploadedDateUtcTicksField;
        
        private string internalFilePathField;
        
        private string hashField;
        
        /// <remarks/>
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public string ParentID {
            get {
                return this.parentIDField;
            }
            set {
                this.parentIDField = value;
            }
        }
        
        /// <remarks/>
        public string RelPath {
            get {
                return this.relPathField;
            }
            set {
                this.relPathField = value;
            }
        }
        
        /// <remarks/>
        public string FileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public long SizeBytes {
            get {
                return this.sizeBytesField;
            }
            set {
                this.sizeBytesField = value;
            }
        }
        
        /// <remarks/>
        public long UploadedDateUtcTicks {
            get {
                return this.uploadedDateUtcTicksField;
            }
            set {
                this.uploadedDateUtcTicksField = value;
            }
        }
        
        /// <remarks/>
        public string InternalFilePath {
            get {
                return this.internalFilePathField;
            }
            set {
                this.internalFilePathField = value;
            }
        }
        
        /// <remarks/>
        public string Hash {
            get {
                return this.hashField;
            }
            set {
                this.hashField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://meldarix.com/wasabi/1.0")]
    public partial class EmailAttachment {
        
        private string nameField;
        
        private byte[] dataField;
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://meldarix.com/wasabi/1.0")]
    public partial class DirectoryEntry2 {
        
        private string typeField;
        
        private string idField;
        
        private string parentIDField;
        
        private string relPathField;
        
        private string fileNameField;
        
        private string nameField;
        
        private long sizeBytesField;
        
        private long uploadedDateUtcTicksField;
        
        private string internalFilePathField;
        
        private string hashField;
        
        private int fileCountField;
        
        private long progenyEditDateUtcTicksField;
        
        /// <remarks/>
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public string ParentID {
            get {
                return this.parentIDField;
            }
            set {
                this.parentIDField = value;
            }
        }
        
        /// <remarks/>
        public string RelPath {
            get {
                return this.relPathField;
            }
            set {
                this.relPathField = value;
            }
        }
        
        /// <remarks/>
        public string FileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public long SizeBytes {
            get {
                return this.sizeBytesField;
            }
            set {
                this.sizeBytesField = value;
            }
        }
        
        /// <remarks/>
        public long UploadedDateUtcTicks {
            get {
                return this.uploadedDateUtcTicksField;
            }
            set {
                this.uploadedDateUtcTicksField = value;
            }
        }
        
        /// <remarks/>
        public string InternalFilePath {
            get {
                return this.internalFilePathField;
            }
            set {
                this.internalFilePathField = value;
            }
        }
        
        /// <remarks/>
        public string Hash {
            get {
                return this.hashField;
            }
            set {
                this.hashField = value;
            }
        }
        
        /// <remarks/>
        public int FileCount {
            get {
                return this.fileCountField;
            }
            set {
                this.fileCountField = value;
            }
        }
        
        /// <remarks/>
        public long ProgenyEditDateUtcTicks {
            get {
                return this.progenyEditDateUtcTicksField;
            }
            set {
                this.progenyEditDateUtcTicksField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://meldarix.com/wasabi/1.0")]
    public partial class OutlookInformation {
        
        private OptionValue sendAliasField;
        
        private OptionValue sendLoginField;
        
        private OptionValue sendInfoField;
        
        private OptionValue sendNotifyField;
        
        private string sendExpireField;
        
        private string maxDLField;
        
        private string sendMaskField;
        
        private OptionValue requestAliasField;
        
        private OptionValue requestLoginField;
        
        private OptionValue requestInfoField;
        
        private OptionValue requestNotifyField;
        
        private string requestExpireField;
        
        private string requestMaskField;
        
        private OptionValue autoConvertField;
        
        private OptionValue convertAfterField;
        
        private OptionValue bannerField;
        
        private int violationBytesField;
        
        private string bannerHTMLField;
        
        private string expireField;
        
        /// <remarks/>
        public OptionValue SendAlias {
            get {
                return this.sendAliasField;
            }
            set {
                this.sendAliasField = value;
            }
        }
        
        /// <remarks/>
        public OptionValue SendLogin {
            get {
                return this.sendLoginField;
            }
            set {
                this.sendLoginField = value;
            }
        }
        
        /// <remarks/>
        public OptionValue SendInfo {
            get {
                return this.sendInfoField;
            }
            set {
                this.sendInfoField = value;
            }
        }
        
        /// <remarks/>
        public OptionValue SendNotify {
            get {
                return this.sendNotifyField;
            }
            set {
                this.sendNotifyField = value;
            }
        }
        
        /// <remarks/>
        public string SendExpire {
            get {
                return this.sendExpireField;
            }
            set {
                this.sendExpireField = value;
            }
        }
        
        /// <remarks/>
        public string MaxDL {
            get {
                return this.maxDLField;
            }
            set {
                this.maxDLField = value;
            }
        }
        
        /// <remarks/>
        public string SendMask {
            get {
                return this.sendMaskField;
            }
            set {
                this.sendMaskField = value;
            }
        }
        
        /// <remarks/>
        public OptionValue RequestAlias {
            get {
                return this.requestAliasField;
            }
            set {
                this.requestAliasField = value;
            }
        }
        
        /// <remarks/>
        public OptionValue RequestLogin {
            get {
                return this.requestLoginField;
            }
            set {
                this.requestLoginField = value;
            }
        }
        
        /// <remarks/>
        public OptionValue RequestInfo {
            get {
                return this.requestInfoField;
            }
            set {
                this.requestInfoField = value;
            }
        }
        
        /// <remarks/>
        public OptionValue RequestNotify {
            get {
                return this.requestNotifyField;
            }
            set {
                this.requestNotifyField = value;
            }
        }
        
        /// <remarks/>
        public string RequestExpire {
            get {
                return this.requestExpireField;
            }
            set {
                this.requestExpireField = value;
            }
        }
        
        /// <remarks/>
        public string RequestMask {
            get {
                return this.requestMaskField;
            }
            set {
                this.requestMaskField = value;
            }
        }
        
        /// <remarks/>
        public OptionValue AutoConvert {
            get {
                return this.autoConvertField;
            }
            set {
                this.autoConvertField = value;
            }
        }
        
        /// <remarks/>
        public OptionValue ConvertAfter {
            get {
                return this.convertAfterField;
            }
            set {
                this.convertAfterField = value;
            }
        }
        
        /// <remarks/>
        public OptionValue Banner {
            get {
                return this.bannerField;
            }
            set {
                this.bannerField = value;
            }
        }
        
        /// <remarks/>
        public int ViolationBytes {
            get {
                return this.violationBytesField;
            }
            set {
                this.violationBytesField = value;
            }
        }
        
        /// <remarks/>
        public string BannerHTML {
            get {
                return this.bannerHTMLField;
            }
            set {
                this.bannerHTMLField = value;
            }
        }
        
        /// <remarks/>
        public string Expire {
            get {
                return this.expireField;
            }
            set {
                this.expireField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://meldarix.com/wasabi/1.0")]
    public partial class LoginInformation {
        
        private string authenticationIDField;
        
        private string companyNameField;
        
        private string planNameField;
        
        private string[] planFeaturesField;
        
        private string userNameFirstField;
        
        private string userNameLastField;
        
        private string userEmailAddressField;
        
        private string applicationUrlField;
        
        private string storageCenterUrlField;
        
        /// <remarks/>
        public string AuthenticationID {
            get {
                return this.authenticationIDField;
            }
            set {
                this.authenticationIDField = value;
            }
        }
        
        /// <remarks/>
        public string CompanyName {
            get {
                return this.companyNameField;
            }
            set {
                this.companyNameField = value;
            }
        }
        
        /// <remarks/>
        public string PlanName {
            get {
                return this.planNameField;
            }
            set {
                this.planNameField = value;
            }
        }
        
        /// <remarks/>
        public string[] PlanFeatures {
            get {
                return this.planFeaturesField;
            }
            set {
                this.planFeaturesField = value;
            }
        }
        
        /// <remarks/>
        public string UserNameFirst {
            get {
                return this.userNameFirstField;
            }
            set {
                this.userNameFirstField = value;
            }
        }
        
        /// <remarks/>
        public string UserNameLast {
            get {
                return this.userNameLastField;
            }
            set {
                this.userNameLastField = value;
            }
        }
        
        /// <remarks/>
        public string UserEmailAddress {
            get {
                return this.userEmailAddressField;
            }
            set {
                this.userEmailAddressField = value;
            }
        }
        
        /// <remarks/>
        public string ApplicationUrl {
            get {
                return this.applicationUrlField;
            }
            set {
                this.applicationUrlField = value;
            }
        }
        
        /// <remarks/>
        public string StorageCenterUrl {
            get {
                return this.storageCenterUrlField;
            }
            set {
                this.storageCenterUrlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://meldarix.com/wasabi/1.0")]
    public enum OptionValue {
        
        /// <remarks/>
        Off,
        
        /// <remarks/>
        On,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://meldarix.com/wasabi/1.0")]
    public partial class DeviceUserWipe {
        
        private string userIDField;
        
        /// <remarks/>
        public string UserID {
            get {
                return this.userIDField;
            }
            set {
                this.userIDField = value;
            }
        }
    }
}
