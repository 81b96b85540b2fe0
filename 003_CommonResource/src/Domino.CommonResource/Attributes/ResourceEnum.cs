/*
 * Defines an attribute for enums that carries one optional string, ArrayName, which is set by name
 * where the attribute is applied.
 */
using System;

namespace Domino.CommonResource.Attributes
{
    [AttributeUsage(AttributeTargets.Enum)]
    public class ResourceEnum : Attribute
    {
        public ResourceEnum()
        {
        }

        public string ArrayName { get; set; }
    }
}
