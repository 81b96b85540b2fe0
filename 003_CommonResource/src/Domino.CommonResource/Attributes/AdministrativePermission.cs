/*
 * Defines a marker attribute, carrying no data, that may be placed only on fields.
 */
using System;

namespace Domino.CommonResource.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class AdministrativePermission : Attribute
    {
        public AdministrativePermission()
        {
        }
    }
}
