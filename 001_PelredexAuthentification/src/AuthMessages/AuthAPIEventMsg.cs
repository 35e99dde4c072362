/*
 * Defines an auth event message that carries an event type and user, client and subscription ids,
 * and addresses it by storing target in the inherited subscriptionID.
 */
using System;

using Pelredex.InterfaceAPI;

namespace Pelredex.Authentification.AuthMessages
{
    class AuthAPIEventMsg : IntMessage
    {
        public AuthAPIEventMsg(int target, AuthAPIEventType type)
        {
            subscriptionID = target;
            Type = type;
        }

        public AuthAPIEventType Type { get; set; }
        public int UserId { get; set; }
        public uint ClientId { get; set; }
        public int SubId { get; set; }
    }
}
