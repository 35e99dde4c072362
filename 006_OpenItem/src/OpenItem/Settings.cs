/*
 * Loads the deploy settings XML once when constructed and answers XPath lookups under its
 * DeployServerConfig root, returning the caller's default when nothing matches.
 */
using System;
using System.Xml;

namespace OpenItem
{
    public class Settings
    {
        private readonly XmlDocument _xmlDocument = new XmlDocument();

        private readonly string _documentPath = string.Format(
            @"{0}\Output\SandBox\DeploySettings.xml", GetInfo.GetBaseProjectPath());

        public Settings()
        {
            // A null resolver keeps Load from fetching external resources that the file
            // references.
            _xmlDocument.XmlResolver = null;
            _xmlDocument.Load(_documentPath);
        }

        public int GetSetting(string xPath, int defaultValue)
        {
            // Node text that is not an integer makes Convert.ToInt32 throw.
            return Convert.ToInt32(GetSetting(xPath, Convert.ToString(defaultValue)));
        }

        public string GetSetting(string xPath, string defaultValue)
        {
            var node = _xmlDocument.SelectSingleNode(@"DeployServerConfig/" + xPath);
            return node != null ? node.InnerText : defaultValue;
        }
    }
}
