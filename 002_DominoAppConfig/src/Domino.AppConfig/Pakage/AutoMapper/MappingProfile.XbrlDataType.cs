/*
 * Maps an XBRL concept's data type text to an XbrlDataType enum value, returned boxed as object.
 */
namespace Domino.AppConfig.Pakage.AutoMapper
{
    using global::AutoMapper;
    using Domino.CommonResource.Enums;
    using Domino.DomainClasses;
    using Domino.ViewModels;
    using System;

    public partial class MappingProfile : Profile
    {
        private static object XbrlDataTypeConverter(XbrlConcept value)
        {
            // Matching is exact and case-sensitive, so any other spelling, a prefixed name or a
            // null DataType falls to Other; for example, "monetaryItemType" gives Monetary.
            switch (value.DataType)
            {
                case "monetaryItemType":
                    return XbrlDataType.Monetary;
                case "stringItemType":
                    return XbrlDataType.String;
                case "textBlockItemType":
                    return XbrlDataType.TextBlock;
                case "perShareItemType":
                    return XbrlDataType.PerShare;
                default:
                    return XbrlDataType.Other;
            }
        }
    }
}
