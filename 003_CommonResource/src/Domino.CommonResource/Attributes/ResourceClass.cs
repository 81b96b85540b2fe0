/*
 * Defines a marker attribute, carrying no data, that may be placed only on classes.
 */
using System;

namespace Domino.CommonResource.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ResourceClass : Attribute
    {
        public ResourceClass()
        {
        }
    }
}
