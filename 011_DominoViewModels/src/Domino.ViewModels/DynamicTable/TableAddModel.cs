/*
 * Input for creating a dynamic table: its name, priority, optional folder, column definitions,
 * creator identity, period references, code and role.
 */
using System.Collections.Generic;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;

namespace Domino.ViewModels
{
    /// <summary>
    /// FluentValidation's Validator attribute binds DynamicTableAddValidator to this type.
    /// </summary>
    [Validator(typeof(DynamicTableAddValidator))]
    public class TableAddModel : ICreatedByInfo, INameHolder
    {
        public string Name { get; set; }
        public int Priority { get; set; }
        public int? FolderId { get; set; }
        /// <summary>
        /// Each FieldViewModel holds one column definition, parsed by its Check methods.
        /// </summary>
        public List<FieldViewModel> Fields { get; set; }
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
        public int PeriodId { get; set; }
        public int ReferencePeriodId { get; set; }
        public int Code { get; set; }
        public DynamicTableRole TableRole { get; set; }
    }
}
