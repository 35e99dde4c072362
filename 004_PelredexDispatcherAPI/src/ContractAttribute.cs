/*
 * Defines an empty marker attribute that carries no data.
 */
using System;

namespace Pelredex.DispatcherAPI
{
    /// <summary>
    /// Without AttributeUsage, it can go on any target, once each.
    /// </summary>
    public class ContractAttribute : Attribute
    {
        public ContractAttribute()
        {
        }
    }
}
