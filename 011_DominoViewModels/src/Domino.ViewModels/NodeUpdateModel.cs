/*
 * Node edited on the client and posted back as a tree: ids arrive as strings, and SetId turns them
 * into the int Id and ParentId that hide NodeModel's, mapping ids that start with "u" to 0.
 * FixValue clears literal "undefined" strings and SetValueDisplayNameIfNecessary fills missing
 * aliases, each walking the whole subtree. DescendantsIdList and Descendents flatten the subtree;
 * the first reads Id, so it yields real ids only after SetId has run, and before that every id is
 * 0. The constructor starts all three lists empty.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using FluentValidation.Attributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels {
    public class NodeUpdateModel: NodeModel, ITimeCreated, ICreatedByInfo, IFormulaHolder {
        public NodeUpdateModel() {
            Children = new List<NodeUpdateModel>();
            ModificationTypes = new List<ModificationType>();
            InvalidCodes = new List<string>();
        }

        [JsonProperty ("id")]
        public string ClientId { get; set; }

        [JsonProperty ("pi")]
        public string ClientParentId { get; set; }

        [JsonProperty ("gid")]
        public int GroupId { get; set; }

        [JsonIgnore]
        public new int Id { get; set; }

        [JsonIgnore]
        public new int ParentId { get; set; }

        [JsonProperty ("cfc")]
        public CashFlowCalculation CashFlowCalculation { get; set; }

        [JsonProperty ("f")]
        public string Formula { get; set; }

        [JsonProperty ("v")]
        public string Value { get; set; }

        public List<NodeUpdateModel> Children { get; set; }

        /// <summary>
        /// Fully qualified because the using System directive would make a bare ValueType ambiguous
        /// with System.ValueType.
        /// </summary>
        [JsonIgnore]
        public Domino.CommonResource.Enums.ValueType ValueType { get; set; }

        [JsonIgnore]
        public string AliasCode { get; set; }
        
        [JsonIgnore]
        public string AliasName { get; set; }
        
        [JsonIgnore]
        public int? ConsolidateCompany { get; set; }

        [JsonIgnore]
        public int Depth { get; set; }

        [JsonIgnore]
        public List<ModificationType> ModificationTypes { get; set; }

        #region ITimeCreated
        [JsonIgnore]
        public DateTime TimeCreated { get; set; }
        #endregion

        #region ICreatedByInfo
        [JsonIgnore]
        public string CreatedByUserId { get; set; }
        #endregion

        [JsonIgnore]
        public List<string> InvalidCodes { get; set; }

        public void SetId () {
            // ToLower makes the "u" check case-insensitive, so "U12" gives 0 and "45" gives 45.
            // Both client ids must be non-null, and any id not starting with "u" must parse as an
            // int or int.Parse throws.
            Id = ClientId.ToLower ().StartsWith ("u") ? 0: int.Parse (ClientId);

            ParentId = ClientParentId.ToLower ().StartsWith ("u")? 0: int.Parse (ClientParentId);

            if (!Children.Any ())
                return;

            foreach (var node in Children) {
                node.SetId ();
            }
        }

        public void FixValue () {
            // The literal text "undefined" is turned into null.
            if (Formula == "undefined") {
                Formula = null;
            }

            if (Value == "undefined") {
                Value = null;
            }

            if (!Children.Any ())
                return;

            foreach (var node in Children) {
                node.FixValue ();
            }
        }

        /// <summary>
        /// نام نمایشی گره تازه ای که نام مستعار ندارد همان نام گره است
        /// </summary>
        public void SetValueDisplayNameIfNecessary () {
            if (string.IsNullOrEmpty (AliasName))
                AliasName = Name;

            if (!Children.Any ())
                return;

            foreach (var node in Children) {
                node.SetValueDisplayNameIfNecessary ();
            }
        }

        public List<int> DescendantsIdList () {
            if (!Children.Any ())
                return new List<int> ();

            // Direct children come first, then each child's descendants in turn: for A with
            // children B and C, and D under B, the result is B, C, D.
            var ids = Children.Select (a => a.Id).ToList ();

            foreach (var child in Children) {
                ids.AddRange (child.DescendantsIdList ());
            }

            return ids;
        }

        public List<NodeUpdateModel> Descendents () {
            var descendents = new List<NodeUpdateModel> ();

            if (!Children.Any ())
                return descendents;

            // Same order as DescendantsIdList: all direct children, then each child's subtree.
            descendents.AddRange (Children);

            foreach (var child in Children) {
                descendents.AddRange (child.Descendents ());
            }

            return descendents;
        }
    }
}
