/*
 * Full company model: the add model plus tree, root and creation fields, validated by the same
 * CompanyAddValidator. It implements ITreeStructure over itself through Children. Depth, Priority
 * and UserName are kept out of JSON.
 */
namespace Domino.ViewModels
{
    using System;
    using System.Collections.Generic;
    using CommonResource.Attributes;
    using Domino.CommonResource.Contracts;
    using Domino.ViewModels.Contracts;
    using Domino.ViewModels.Validators;
    using FluentValidation.Attributes;
    using Newtonsoft.Json;
    [ResourceClass]
    [Validator(typeof(CompanyAddValidator))]
    public class CompanyViewModel : CompanyAddModel, ITimeCreated, IAddedEntityModel, ITreeStructure<CompanyViewModel>, IUserNameHolder
    {
        /// <summary>
        /// Children begins empty, so tree walks need no null check on leaves.
        /// </summary>
        public CompanyViewModel()
        {
            Children = new List<CompanyViewModel>();
        }

        public int? RootId { get; set; }
        public bool IsRoot { get; set; }
        public string EnName { get; set; }
        public List<CompanyViewModel> Children { get; set; }
        public DateTime TimeCreated { get; set; }
        public bool Added { get; set; }

        #region Not Map

        /// <summary>
        /// These JsonIgnore members are never sent or read from JSON and can only be set in code.
        /// </summary>
        [JsonIgnore]
        public int Depth { get; set; }
        [JsonIgnore]
        public int Priority { get; set; }
        [JsonIgnore] public string UserName { get; set; }

        #endregion

    }
}
