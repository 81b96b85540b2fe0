/*
 * A stored table as shown to users: the add-model data plus id, archive flag, folder name and an
 * Added marker.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;

namespace Domino.ViewModels
{
    [Validator(typeof(DynamicTableViewModelValidator))]
    public class TableViewModel : TableAddModel, IAddedEntityModel
    {
        public TableViewModel()
        {
            // Starting with an empty list lets CheckColumnName test result.Fields for repeated
            // names on a new instance.
            Fields = new List<FieldViewModel>();
        }
        public string Id { get; set; }
        public bool Archived { get; set; }
        public string FolderName { get; set; }
        public bool Added { get; set; }
    }
}
