/*
 * Declares a COM-imported interface, identified by its GUID, whose single method runs the custom
 * tool through dispatch id 4.
 */
namespace VSLangProj {
    /// <summary>
    /// TypeIdentifier with ComImport marks this as an embedded local type, matched to the COM type
    /// by this GUID.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("89FF44C6-979D-49B6-AF56-EC9509001DE4")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface VSProjectItem {
        
        /// <summary>
        /// Executes the custom tool.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        void RunCustomTool();
    }
}
