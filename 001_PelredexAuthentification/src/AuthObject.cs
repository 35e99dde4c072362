/*
 * Defines a value object that names an authentication target by a type and a service name, with
 * both properties marked as database members. Equality compares both properties, and the hash is
 * built from the same pair so that equal objects hash alike.
 */
using System;
using Pelredex.DBService.DBAttributes;

namespace Pelredex.Authentification
{
    [DBContractAttribute]
    public class AuthObject
    {
        public AuthObject() { }
        /// <summary>
        /// Gives a target of a non-internal type with an empty service name, as GenerateTarget's
        /// default case uses.
        /// </summary>
        internal AuthObject(AuthTargetType externalDBType)
        {
            this.Type = externalDBType;
            this.Service = "";
        }
        /// <summary>
        /// Always gives an Internal target; GenerateTarget passes the whole composite string, such
        /// as "Internal#DeveloperName#users", as the service.
        /// </summary>
        internal AuthObject(string internalDBName)
        {
            this.Type = AuthTargetType.Internal;
            this.Service = internalDBName;
        }
        internal AuthObject(AuthTargetType DBType, string DBName)
        {
            this.Type= DBType;
            this.Service = DBName;
        }

        [DBMemberAttribute]
        public AuthTargetType Type { get; private set; }
        [DBMemberAttribute]
        public string Service { get; private set; }

        public static bool operator ==(AuthObject left, AuthObject right)
        {
            // Two null operands compare equal, one null operand compares unequal, and otherwise
            // both Type and Service must match.
            return (left.IsNull() && right.IsNull()) || (left.IsNotNull() && right.IsNotNull() && left.Type == right.Type && left.Service == right.Service);
        }

        public static bool operator !=(AuthObject left, AuthObject right)
        {
            // This is the exact negation of ==, spelled out case by case over null and non-null
            // operands.
            return (left.IsNotNull() && right.IsNull()) || (left.IsNull() && right.IsNotNull()) || (left.IsNotNull() && right.IsNotNull() && (left.Type != right.Type || left.Service != right.Service));
        }

        /// <summary>
        /// Any non-AuthObject argument, including null, returns false.
        /// </summary>
        public override bool Equals(object right)
        {
            if (right is AuthObject)
                return Type == (right as AuthObject).Type && Service == (right as AuthObject).Service;
            else
                return false;
        }

        public override int GetHashCode()
        {
            // The hash uses the enum's name, so Internal with "x" hashes the string "Internal#x".
            return (Type + "#" + Service).GetHashCode();
        }
    }
}
