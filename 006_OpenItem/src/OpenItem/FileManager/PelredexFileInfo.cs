namespace OpenItem.FileManager
{
    /// <summary>
    /// A file or folder entry the file manager service returns; the add-in reads none of its
    /// fields.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    public class PelredexFileInfo
    {
    }
}
