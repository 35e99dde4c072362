/*
 * Defines the query that asks whether an OAuth2 provider with the given composite name exists,
 * answered by Respond(bool).
 */
using Pelredex.InterfaceAPI;

namespace Pelredex.Authentification.AuthMessages
{
    class OAuthScanMSG : IntMessage
    {
        internal OAuthScanMSG(string ProviderName)
        {
            this.ProviderName = ProviderName;
        }
        internal string ProviderName { get; private set; }
        internal bool result { get; private set; }
        internal void Respond(bool result)
        {
            // The result is set before SendBack so GenerateTarget can read it right after Ask.
            this.result = result;
            SendBack();
        }
    }
}
