/*
 * Defines an attribute for enum fields that holds display data for one enum value: a color, Name
 * and FaName texts, a group, Hidden and AccountFilter flags, and a data type. Every property is
 * optional and is set by name where the attribute is applied.
 */
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.TableEnums;
using System;

namespace Domino.CommonResource.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ResourceEnumField : Attribute
    {
        public ResourceEnumField()
        {
        }
        public Color Color { get; set; }
        public string Name { get; set; }
        public string FaName { get; set; }
        public string Group { get; set; }
        public bool Hidden { get; set; }
        public bool AccountFilter { get; set; }
        public DataType DataType { get; set; }
    }
}
