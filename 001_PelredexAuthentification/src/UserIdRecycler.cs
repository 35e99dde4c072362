/*
 * A stored record pairing a user id with a baseId; the id-only constructor sets baseId to -1.
 */
using Pelredex.DBService.DBAttributes;

namespace Pelredex.Authentification
{
    [DBContract]
    class UserIdRecycler
    {
        [DBMember]
        public int id { get; set; }
        [DBMember]
        public int baseId { get; set; }

        public UserIdRecycler(int id)
        {
            this.id = id;
            baseId = -1;
        }

        public UserIdRecycler()
        {
        }
    }
}
