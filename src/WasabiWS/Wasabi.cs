namespace MeldaRix.Services.WasabiWS {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.233")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="Wasabi", Namespace="http://meldarix.com/wasabi/1.0")]
    public partial class Wasabi : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/Authenticate", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public LoginInformation Authenticate(string applicationCode, string applicationAuthString, string username, string password) {
            object[] results = this.Invoke("Authenticate", new object[] {
                        applicationCode,
                        applicationAuthString,
                        username,
                        password});
            return ((LoginInformation)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/Authenticate2", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public LoginInformation Authenticate2(string applicationCode, string applicationAuthString, string username, string password, string usersIPAddress, out string loggedInUserID, out string loggedInAccountID) {
            object[] results = this.Invoke("Authenticate2", new object[] {
                        applicationCode,
                        applicationAuthString,
                        username,
                        password,
                        usersIPAddress});
            loggedInUserID = ((string)(results[1]));
            loggedInAccountID = ((string)(results[2]));
            return ((LoginInformation)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/AuthenticateDevice", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public LoginInformation AuthenticateDevice(string applicationCode, string applicationAuthString, string username, string password, string usersIPAddress, string deviceID, out string loggedInUserID, out string loggedInAccountID) {
            object[] results = this.Invoke("AuthenticateDevice", new object[] {
                        applicationCode,
                        applicationAuthString,
                        username,
                        password,
                        usersIPAddress,
                        deviceID});
            loggedInUserID = ((string)(results[1]));
            loggedInAccountID = ((string)(results[2]));
            return ((LoginInformation)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/AuthenticateSSO", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public LoginInformation AuthenticateSSO(string applicationCode, string applicationAuthString, string assertString, string usersIPAddress, out string loggedInUserID, out string loggedInAccountID) {
            object[] results = this.Invoke("AuthenticateSSO", new object[] {
                        applicationCode,
                        applicationAuthString,
                        assertString,
                        usersIPAddress});
            loggedInUserID = ((string)(results[1]));
            loggedInAccountID = ((string)(results[2]));
            return ((LoginInformation)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/AuthenticateSAML", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public LoginInformation AuthenticateSAML(string applicationCode, string applicationAuthString, string samlTokenString, string usersIPAddress, out string loggedInUserID, out string loggedInAccountID) {
            object[] results = this.Invoke("AuthenticateSAML", new object[] {
                        applicationCode,
                        applicationAuthString,
                        samlTokenString,
                        usersIPAddress});
            loggedInUserID = ((string)(results[1]));
            loggedInAccountID = ((string)(results[2]));
            return ((LoginInformation)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/AuthenticateAuthID", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public LoginInformation AuthenticateAuthID(string applicationCode, string applicationAuthString, string authID, string usersIPAddress, out string loggedInUserID, out string loggedInAccountID) {
            object[] results = this.Invoke("AuthenticateAuthID", new object[] {
                        applicationCode,
                        applicationAuthString,
                        authID,
                        usersIPAddress});
            loggedInUserID = ((string)(results[1]));
            loggedInAccountID = ((string)(results[2]));
            return ((LoginInformation)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/ChangePassword", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ChangePassword(string authID, string userEmailAddress, string newPassword) {
            this.Invoke("ChangePassword", new object[] {
                        authID,
                        userEmailAddress,
                        newPassword});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/GetOutlookInformation", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OutlookInformation GetOutlookInformation(string authID) {
            object[] results = this.Invoke("GetOutlookInformation", new object[] {
                        authID});
            return ((OutlookInformation)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/ConfirmUser", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ConfirmUser(string authID, string settings) {
            this.Invoke("ConfirmUser", new object[] {
                        authID,
                        settings});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/Logout", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Logout(string authID) {
            this.Invoke("Logout", new object[] {
                        authID});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/CreateAliasForEmail", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateAliasForEmail(string authID, string email, string shareID) {
            object[] results = this.Invoke("CreateAliasForEmail", new object[] {
                        authID,
                        email,
                        shareID});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/CreateAndNotify", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void CreateAndNotify(string authID, string[] emails, string userEmailAddress, string userNameFirst, string userNameLast, string systemName) {
            this.Invoke("CreateAndNotify", new object[] {
                        authID,
                        emails,
                        userEmailAddress,
                        userNameFirst,
                        userNameLast,
                        systemName});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/CreateFolderIfNecessary", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateFolderIfNecessary(string authID, string parentIdOrPath, string newFolderName) {
            object[] results = this.Invoke("CreateFolderIfNecessary", new object[] {
                        authID,
                        parentIdOrPath,
                        newFolderName});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/DeleteFile", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DeleteFile(string authID, string itemIDOrPath) {
            object[] results = this.Invoke("DeleteFile", new object[] {
                        authID,
                        itemIDOrPath});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/DeleteFolder", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DeleteFolder(string authID, string sfIDorPath, bool failIfFolderNotEmpty) {
            object[] results = this.Invoke("DeleteFolder", new object[] {
                        authID,
                        sfIDorPath,
                        failIfFolderNotEmpty});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/GetDirectory", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DirectoryEntry[] GetDirectory(string authID, string parentIdOrPath, bool recursive, bool foldersOnly) {
            object[] results = this.Invoke("GetDirectory", new object[] {
                        authID,
                        parentIdOrPath,
                        recursive,
                        foldersOnly});
            return ((DirectoryEntry[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/GetDirectoryEx", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DirectoryEntry[] GetDirectoryEx(string authID, string parentIdOrPath, bool recursive, bool foldersOnly) {
            object[] results = this.Invoke("GetDirectoryEx", new object[] {
                        authID,
                        parentIdOrPath,
                        recursive,
                        foldersOnly});
            return ((DirectoryEntry[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/GetDirectory2", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DirectoryEntry2[] GetDirectory2(string authID, string parentIdOrPath, bool recursive, bool foldersOnly) {
            object[] results = this.Invoke("GetDirectory2", new object[] {
                        authID,
                        parentIdOrPath,
                        recursive,
                        foldersOnly});
            return ((DirectoryEntry2[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/GetDownloadTokensMultipleFiles", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] GetDownloadTokensMultipleFiles(string authID, string[] itemIds) {
            object[] results = this.Invoke("GetDownloadTokensMultipleFiles", new object[] {
                        authID,
                        itemIds});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/UpdateHashes", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int UpdateHashes(string authID) {
            object[] results = this.Invoke("UpdateHashes", new object[] {
                        authID});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/GetDownloadUrlSingleFile2", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDownloadUrlSingleFile2(string authID, string sfIDorPath, out string token) {
            object[] results = this.Invoke("GetDownloadUrlSingleFile2", new object[] {
                        authID,
                        sfIDorPath});
            token = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/GetItemInfo", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DirectoryEntry GetItemInfo(string authID, string IDorPath) {
            object[] results = this.Invoke("GetItemInfo", new object[] {
                        authID,
                        IDorPath});
            return ((DirectoryEntry)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/GetItemInfoByID", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DirectoryEntry GetItemInfoByID(string authID, string ID) {
            object[] results = this.Invoke("GetItemInfoByID", new object[] {
                        authID,
                        ID});
            return ((DirectoryEntry)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/GetItemInfo2", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DirectoryEntry2 GetItemInfo2(string authID, string IDorPath) {
            object[] results = this.Invoke("GetItemInfo2", new object[] {
                        authID,
                        IDorPath});
            return ((DirectoryEntry2)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/GetItemInfoByID2", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DirectoryEntry2 GetItemInfoByID2(string authID, string ID) {
            object[] results = this.Invoke("GetItemInfoByID2", new object[] {
                        authID,
                        ID});
            return ((DirectoryEntry2)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/GetItemInfoByPath", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DirectoryEntry GetItemInfoByPath(string authID, string path) {
            object[] results = this.Invoke("GetItemInfoByPath", new object[] {
                        authID,
                        path});
            return ((DirectoryEntry)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/GetAccountsByEmailPasswordRequireHomeFolders", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AccountInfo[] GetAccountsByEmailPasswordRequireHomeFolders(string applicationCode, string applicationAuthString, string email, string password, bool employeesOnly, bool requireHomeFolders) {
            object[] results = this.Invoke("GetAccountsByEmailPasswordRequireHomeFolders", new object[] {
                        applicationCode,
                        applicationAuthString,
                        email,
                        password,
                        employeesOnly,
                        requireHomeFolders});
            return ((AccountInfo[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/GetStorageCenterUrlAndAuthID", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetStorageCenterUrlAndAuthID(out string authID) {
            object[] results = this.Invoke("GetStorageCenterUrlAndAuthID", new object[] {});
            authID = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/GetUploadEncParamsAnon", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetUploadEncParamsAnon(string parentIDorPath, out string authID) {
            object[] results = this.Invoke("GetUploadEncParamsAnon", new object[] {
                        parentIDorPath});
            authID = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/ReportError", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ReportError(string subject, string message) {
            this.Invoke("ReportError", new object[] {
                        subject,
                        message});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/CreateNewShareID", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateNewShareID(string authID, string type, string title, bool requireLogin, bool requireUserInfo, string parentID, System.DateTime expirationDate, int maxDownloads, bool notify) {
            object[] results = this.Invoke("CreateNewShareID", new object[] {
                        authID,
                        type,
                        title,
                        requireLogin,
                        requireUserInfo,
                        parentID,
                        expirationDate,
                        maxDownloads,
                        notify});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/AddItemsToShareID_2", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool AddItemsToShareID_2(string authID, string shareID, string itemIDsCommaSeparated) {
            object[] results = this.Invoke("AddItemsToShareID_2", new object[] {
                        authID,
                        shareID,
                        itemIDsCommaSeparated});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/DeleteShareIDRecord", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DeleteShareIDRecord(string shareID) {
            object[] results = this.Invoke("DeleteShareIDRecord", new object[] {
                        shareID});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/RenameFile", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool RenameFile(string authID, string itemIdOrPath, string newFilename) {
            object[] results = this.Invoke("RenameFile", new object[] {
                        authID,
                        itemIdOrPath,
                        newFilename});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/CopySameFolder", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CopySameFolder(string authID, string itemIdOrPath, string newFilename) {
            object[] results = this.Invoke("CopySameFolder", new object[] {
                        authID,
                        itemIdOrPath,
                        newFilename});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/MoveFile", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool MoveFile(string authID, string itemIdOrPath, string newParentIdOrPath) {
            object[] results = this.Invoke("MoveFile", new object[] {
                        authID,
                        itemIdOrPath,
                        newParentIdOrPath});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.WebMethodAttribute(MessageName="MoveFile2")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/MoveFile2", RequestElementName="MoveFile2", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseElementName="MoveFile2Response", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("MoveFile2Result")]
        public bool MoveFile(string authID, string itemIdOrPath, string newParentIdOrPath, string newFilename) {
            object[] results = this.Invoke("MoveFile2", new object[] {
                        authID,
                        itemIdOrPath,
                        newParentIdOrPath,
                        newFilename});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/RegisterDeviceUserWithType", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RegisterDeviceUserWithType(string authID, string deviceName, string deviceType, string deviceID) {
            object[] results = this.Invoke("RegisterDeviceUserWithType", new object[] {
                        authID,
                        deviceName,
                        deviceType,
                        deviceID});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/CheckWipe", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] CheckWipe(string applicationCode, string applicationAuthString, string deviceID) {
            object[] results = this.Invoke("CheckWipe", new object[] {
                        applicationCode,
                        applicationAuthString,
                        deviceID});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/ReportWipe", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ReportWipe(string applicationCode, string applicationAuthString, string deviceID, string[] wipedUserIDs) {
            object[] results = this.Invoke("ReportWipe", new object[] {
                        applicationCode,
                        applicationAuthString,
                        deviceID,
                        wipedUserIDs});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.WebMethodAttribute(MessageName="ReportWipe2")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/ReportWipe2", RequestElementName="ReportWipe2", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseElementName="ReportWipe2Response", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayAttribute("ReportWipe2Result")]
        public string[] ReportWipe(string applicationCode, string applicationAuthString, string deviceID, DeviceUserWipe[] wipedUsers) {
            object[] results = this.Invoke("ReportWipe2", new object[] {
                        applicationCode,
                        applicationAuthString,
                        deviceID,
                        wipedUsers});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/SendErrorLog", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendErrorLog(string applicationCode, string applicationAuthString, string subject, string body, EmailAttachment[] attachments) {
            object[] results = this.Invoke("SendErrorLog", new object[] {
                        applicationCode,
                        applicationAuthString,
                        subject,
                        body,
                        attachments});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/MagellanOpenItem", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OpenFileInformation MagellanOpenItem(string authID, string itemIDorPath, bool startPrep) {
            object[] results = this.Invoke("MagellanOpenItem", new object[] {
                        authID,
                        itemIDorPath,
                        startPrep});
            return ((OpenFileInformation)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/MagellanOpenItem2", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OpenFileInformation MagellanOpenItem2(string authID, string itemIDorPath, bool startPrep, string hashOfCachedFile, out int prepStatus) {
            object[] results = this.Invoke("MagellanOpenItem2", new object[] {
                        authID,
                        itemIDorPath,
                        startPrep,
                        hashOfCachedFile});
            prepStatus = ((int)(results[1]));
            return ((OpenFileInformation)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/MagellanOpenItem3", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OpenFileInformation MagellanOpenItem3(string authID, string itemIDorPath, bool startPrep, string hashOfCachedFile, out int prepStatus, out string prepStorageCenterUrl) {
            object[] results = this.Invoke("MagellanOpenItem3", new object[] {
                        authID,
                        itemIDorPath,
                        startPrep,
                        hashOfCachedFile});
            prepStatus = ((int)(results[1]));
            prepStorageCenterUrl = ((string)(results[2]));
            return ((OpenFileInformation)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/MagellanLogDownload", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void MagellanLogDownload(string authID, string downloadLogInfo, bool isComplete, long bytesDownloaded, long startTime, long endTime, string ipAddress, string serverName, string status, string statusDetail) {
            this.Invoke("MagellanLogDownload", new object[] {
                        authID,
                        downloadLogInfo,
                        isComplete,
                        bytesDownloaded,
                        startTime,
                        endTime,
                        ipAddress,
                        serverName,
                        status,
                        statusDetail});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://meldarix.com/wasabi/1.0/AppReport", RequestNamespace="http://meldarix.com/wasabi/1.0", ResponseNamespace="http://meldarix.com/wasabi/1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool AppReport(string authID, string applicationCode, string version) {
            object[] results = this.Invoke("AppReport", new object[] {
                        authID,
                        applicationCode,
                        version});
            return ((bool)(results[0]));
        }
    }
}
