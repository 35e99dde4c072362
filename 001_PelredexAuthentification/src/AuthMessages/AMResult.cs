namespace Pelredex.Authentification.AuthMessages
{
    /// <summary>
    /// The result a social-network worker writes into the login message it hands back; the clients
    /// read it as an AuthError. The default value is 0, AuthError.DataBaseUnknownError.
    /// </summary>
    struct AMResult
    {
        readonly AuthError value;

        AMResult(AuthError value)
        {
            this.value = value;
        }

        internal static readonly AMResult Error = new AMResult(AuthError.ExternalAuthServiceError);
        internal static readonly AMResult AuthorizationFailed = new AMResult(AuthError.WrongNameOrPassword);
        internal static readonly AMResult UserExternalAuthOK = new AMResult(AuthError.NoError);

        public static implicit operator int(AMResult result)
        {
            return (int)result.value;
        }
    }
}
