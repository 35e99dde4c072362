/*
 * Declares the callback shape that carries a user id, client id and sub id for authentication
 * events.
 */
namespace Pelredex.Authentification
{
    public delegate void onAuthAPIEvent(int userId, uint clientId, int subId);
}
