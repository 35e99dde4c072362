/*
 * Plain data record of one client's channel, display settings, identity and position; it holds no
 * logic, so any defaults and checks are left to callers.
 */
using System;
using System.Xml.Serialization;

namespace ObdeNix.Client
{
    [Serializable]
    public class ClientDescr
    {
        public int LastChannel { get; set; }
        public PelredexUIMode UIMode { get; set; }
        public PelredexUIColorScheme ColorScheme { get; set; }
        /// <summary>
        /// XmlSerializer writes only public members, so this internal property and Position are not
        /// included when XmlSerializer is used.
        /// </summary>
        internal Pelredex.GraphicsModel.PelredexSize ScreenSize { get; set; }
        public uint ClientId { get; set; }
        internal Pelredex.GraphicsModel.PelredexPoint Position { get; set; }
        public string ClientName { get; set; }
    }
}
