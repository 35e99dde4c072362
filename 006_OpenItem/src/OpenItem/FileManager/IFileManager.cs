namespace OpenItem.FileManager
{
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="FileManager.IFileManager")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface IFileManager
{
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/AddDataFile", ReplyAction="http://tempuri.org/IFileManager/AddDataFileResponse")]
    bool AddDataFile(int certId, string key, bool release, string fileName, byte[] fileData);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/AddDataFile", ReplyAction="http://tempuri.org/IFileManager/AddDataFileResponse")]
    System.Threading.Tasks.Task<bool> AddDataFileAsync(int certId, string key, bool release, string fileName, byte[] fileData);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/AddDataFolder", ReplyAction="http://tempuri.org/IFileManager/AddDataFolderResponse")]
    bool AddDataFolder(int certId, string key, bool release, string folderName);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/AddDataFolder", ReplyAction="http://tempuri.org/IFileManager/AddDataFolderResponse")]
    System.Threading.Tasks.Task<bool> AddDataFolderAsync(int certId, string key, bool release, string folderName);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/AddAppFile", ReplyAction="http://tempuri.org/IFileManager/AddAppFileResponse")]
    bool AddAppFile(int certId, string key, bool release, string fileName, byte[] fileData);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/AddAppFile", ReplyAction="http://tempuri.org/IFileManager/AddAppFileResponse")]
    System.Threading.Tasks.Task<bool> AddAppFileAsync(int certId, string key, bool release, string fileName, byte[] fileData);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/RemoveDataFile", ReplyAction="http://tempuri.org/IFileManager/RemoveDataFileResponse")]
    bool RemoveDataFile(int certId, string key, bool release, string fileName);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/RemoveDataFile", ReplyAction="http://tempuri.org/IFileManager/RemoveDataFileResponse")]
    System.Threading.Tasks.Task<bool> RemoveDataFileAsync(int certId, string key, bool release, string fileName);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/RemoveDataFolder", ReplyAction="http://tempuri.org/IFileManager/RemoveDataFolderResponse")]
    bool RemoveDataFolder(int certId, string key, bool release, string folderName);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/RemoveDataFolder", ReplyAction="http://tempuri.org/IFileManager/RemoveDataFolderResponse")]
    System.Threading.Tasks.Task<bool> RemoveDataFolderAsync(int certId, string key, bool release, string folderName);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/RemoveAppFile", ReplyAction="http://tempuri.org/IFileManager/RemoveAppFileResponse")]
    bool RemoveAppFile(int certId, string key, bool release, string fileName);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/RemoveAppFile", ReplyAction="http://tempuri.org/IFileManager/RemoveAppFileResponse")]
    System.Threading.Tasks.Task<bool> RemoveAppFileAsync(int certId, string key, bool release, string fileName);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/ClearDataFolder", ReplyAction="http://tempuri.org/IFileManager/ClearDataFolderResponse")]
    bool ClearDataFolder(int certId, string key, bool release);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/ClearDataFolder", ReplyAction="http://tempuri.org/IFileManager/ClearDataFolderResponse")]
    System.Threading.Tasks.Task<bool> ClearDataFolderAsync(int certId, string key, bool release);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/ClearAppFolder", ReplyAction="http://tempuri.org/IFileManager/ClearAppFolderResponse")]
    bool ClearAppFolder(int certId, string key, bool release);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/ClearAppFolder", ReplyAction="http://tempuri.org/IFileManager/ClearAppFolderResponse")]
    System.Threading.Tasks.Task<bool> ClearAppFolderAsync(int certId, string key, bool release);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/GetDataFiles", ReplyAction="http://tempuri.org/IFileManager/GetDataFilesResponse")]
    OpenItem.FileManager.PelredexFileInfo[] GetDataFiles(int certId, string key, bool release, string folder);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/GetDataFiles", ReplyAction="http://tempuri.org/IFileManager/GetDataFilesResponse")]
    System.Threading.Tasks.Task<OpenItem.FileManager.PelredexFileInfo[]> GetDataFilesAsync(int certId, string key, bool release, string folder);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/GetDataFolders", ReplyAction="http://tempuri.org/IFileManager/GetDataFoldersResponse")]
    OpenItem.FileManager.PelredexFileInfo[] GetDataFolders(int certId, string key, bool release, string folder);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/GetDataFolders", ReplyAction="http://tempuri.org/IFileManager/GetDataFoldersResponse")]
    System.Threading.Tasks.Task<OpenItem.FileManager.PelredexFileInfo[]> GetDataFoldersAsync(int certId, string key, bool release, string folder);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/GetAppFiles", ReplyAction="http://tempuri.org/IFileManager/GetAppFilesResponse")]
    OpenItem.FileManager.PelredexFileInfo[] GetAppFiles(int certId, string key, bool release);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/GetAppFiles", ReplyAction="http://tempuri.org/IFileManager/GetAppFilesResponse")]
    System.Threading.Tasks.Task<OpenItem.FileManager.PelredexFileInfo[]> GetAppFilesAsync(int certId, string key, bool release);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/GetAppFile", ReplyAction="http://tempuri.org/IFileManager/GetAppFileResponse")]
    byte[] GetAppFile(int certId, string key, bool release, string fileName);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/GetAppFile", ReplyAction="http://tempuri.org/IFileManager/GetAppFileResponse")]
    System.Threading.Tasks.Task<byte[]> GetAppFileAsync(int certId, string key, bool release, string fileName);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/GetDataFile", ReplyAction="http://tempuri.org/IFileManager/GetDataFileResponse")]
    byte[] GetDataFile(int certId, string key, bool release, string fileName);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileManager/GetDataFile", ReplyAction="http://tempuri.org/IFileManager/GetDataFileResponse")]
    System.Threading.Tasks.Task<byte[]> GetDataFileAsync(int certId, string key, bool release, string fileName);
}
}
