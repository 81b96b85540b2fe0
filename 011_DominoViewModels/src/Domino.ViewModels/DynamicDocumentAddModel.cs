/*
 * Holds the input for creating a dynamic document and turns its loosely typed DocumentProperties
 * into the properties class that matches DynamicDocumentType. GetRightProperties picks one of five
 * getters. Each getter prefers an already typed _DocumentProperties and otherwise deserializes the
 * raw DocumentProperties text. In both cases it then runs a matching Fix routine that drops
 * incomplete entries and clears settings that do not apply. A null raw payload yields a fresh
 * instance with no fix applied. The Fix routines edit objects in place, so repeated calls on the
 * typed path keep reworking the same instance.
 */
using Domino.CommonResource;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
    [Validator(typeof(DynamicDocumentAddValidator))]
    public class DynamicDocumentAddModel : IUserNameInfo, ICreatedByInfo, ITitleHolder
    {
        public int Priority { get; set; }
        public int Code { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DynamicDocumentType DynamicDocumentType { get; set; }
        /// <summary>
        /// Raw properties payload; its ToString is expected to produce JSON for the type-specific
        /// getter to deserialize.
        /// </summary>
        public object DocumentProperties { get; set; }
        public string CreateByUser { get; set; }
        public int? FolderId { get; set; }
        public int PeriodId { get; set; }

        /// <summary>
        /// Properties marked JsonIgnore are neither written nor read by Newtonsoft JSON.
        /// </summary>
        [JsonIgnore]
        public int ReferencePeriodId { get; set; }
        [JsonIgnore]
        public string CreatedByUserId { get; set; }
        [JsonIgnore]
        public int CreatedByCategoryId { get; set; }
        /// <summary>
        /// Already typed properties. When this is set, the getters cast it to the class for
        /// DynamicDocumentType, which throws InvalidCastException if the two disagree.
        /// </summary>
        [JsonIgnore]
        public IDocumentProperties _DocumentProperties { get; set; }
        
        /// <summary>
        /// NullValueHandling.Ignore skips JSON nulls, so they leave the defaults of a freshly
        /// constructed properties object in place.
        /// </summary>
        [JsonIgnore]
        private JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };


        public IDocumentProperties GetRightProperties()
        {
            // Every type not listed falls to ApportionmentProperties.
            switch (DynamicDocumentType)
            {
                case DynamicDocumentType.Computational:
                    return ComputationalProperties();
                case DynamicDocumentType.Aggregation:
                    return AggregationProperties();
                case DynamicDocumentType.Column:
                    return ColumnProperties();
                case DynamicDocumentType.DeleteCost:
                    return DeleteCostProperties();
                default:
                    return ApportionmentProperties();
            }
        }

        public ComputationalDocumentProperties ComputationalProperties()
        {
            var properties = new ComputationalDocumentProperties();

            // The typed path runs the fix without edit mode, so formula values are left as they
            // are.
            if (_DocumentProperties != null)
            {
                properties = (ComputationalDocumentProperties)_DocumentProperties;
                FixComputationalProperties(properties, false);
                return properties;
            }

            // A missing payload returns an empty instance without running any fix; the other
            // getters follow the same order.
            if (DocumentProperties == null)
                return properties;

            // Text from the raw payload is deserialized and then fixed in edit mode, which also
            // converts array formula values into lists of ints.
            properties = JsonConvert.DeserializeObject<ComputationalDocumentProperties>(DocumentProperties.ToString(), SerializerSettings);
            FixComputationalProperties(properties, true);

            return properties;
        }

        public ApportionmentDocumentProperties ApportionmentProperties()
        {
            var properties = new ApportionmentDocumentProperties();

            if (_DocumentProperties != null)
            {
                properties = (ApportionmentDocumentProperties)_DocumentProperties;
                FixApportionProperties(properties);
                return properties;
            }

            if (DocumentProperties == null)
                return properties;

            properties = JsonConvert.DeserializeObject<ApportionmentDocumentProperties>(DocumentProperties.ToString(), SerializerSettings);
            FixApportionProperties(properties);

            return properties;
        }

        public AggregationDocumentProprties AggregationProperties()
        {
            var properties = new AggregationDocumentProprties();

            if (_DocumentProperties != null)
            {
                properties = (AggregationDocumentProprties)_DocumentProperties;
                FixAggregationProperties(properties);
                return properties;
            }

            if (DocumentProperties == null)
                return properties;

            properties = JsonConvert.DeserializeObject<AggregationDocumentProprties>(DocumentProperties.ToString(), SerializerSettings);
            FixAggregationProperties(properties);

            return properties;
        }

        public ColumnDocumentProperties ColumnProperties()
        {
            var properties = new ColumnDocumentProperties();

            if (_DocumentProperties != null)
            {
                properties = (ColumnDocumentProperties)_DocumentProperties;
                FixColumnProperties(properties);
                return properties;
            }

            if (DocumentProperties == null)
                return properties;

            properties = JsonConvert.DeserializeObject<ColumnDocumentProperties>(DocumentProperties.ToString(), SerializerSettings);
            FixColumnProperties(properties);

            return properties;
        }
        
        public DeleteCostDocumentProperties DeleteCostProperties()
        {
            var properties = new DeleteCostDocumentProperties();

            if (_DocumentProperties != null)
            {
                properties = (DeleteCostDocumentProperties)_DocumentProperties;
                FixDeleteCostProperties(properties);
                return properties;
            }

            if (DocumentProperties == null)
                return properties;

            properties = JsonConvert.DeserializeObject<DeleteCostDocumentProperties>(DocumentProperties.ToString(), SerializerSettings);
            FixDeleteCostProperties(properties);

            return properties;
        }

        private void FixApportionProperties(ApportionmentDocumentProperties properties)
        {
            // Other fields that lack a table or point at field 0 are dropped.
            if (properties.OtherFields != null && properties.OtherFields.Any())
            {
                properties.OtherFields.RemoveAll(a => a.SelectedTable == null || a.SelectedField == 0);
            }
            
            if (properties.DestinationAccountCodes != null && properties.DestinationAccountCodes.Any())
            {
                // Non-default destination codes missing either AccountCode or Value are dropped;
                // default entries are kept even when blank.
                properties
                    .DestinationAccountCodes
                    .RemoveAll(a => !a.Default && (string.IsNullOrEmpty(a.AccountCode) || string.IsNullOrEmpty(a.Value)));
            }

            // Converts the single DestinationAccountCode form into a one-item list marked Default,
            // carrying its WithFlow flag and the default title as Value. This runs only when the
            // list is null, so an empty list stays empty.
            if (properties.DestinationAccountCodes == null && !string.IsNullOrEmpty(properties.DestinationAccountCode))
            {
                properties.DestinationAccountCodes = new List<DestinationAccountCode>()
                {
                    new DestinationAccountCode()
                    {
                        AccountCode = properties.DestinationAccountCode,
                        Default = true,
                        WithFlow = properties.DestinationAccountCodeWithFlow,
                        Value = CommonResource.Constants.Titles.Default
                    }
                };
            }

        }

        private void FixAggregationProperties(AggregationDocumentProprties properties)
        {
            // With no destination values, the whole fix is skipped, including the condition
            // clearing below.
            if (properties.DestinationValues == null || !properties.DestinationValues.Any())
            {
                return;
            }

            // Values whose type is SourceTableField or SourceRow are kept even with a null Value;
            // every other type needs a Value.
            properties.DestinationValues.RemoveAll(a => (a.CalculationValueType != CalculationValueType.SourceTableField && a.CalculationValueType != CalculationValueType.SourceRow) && a.Value == null);

            // Document calculation keeps DestinationKeys and clears the destination table
            // condition; any other calculation type does the reverse.
            if (properties.DestinationCalculationType == DestinationCalculationType.Document)
            {
                properties.DestinationTableCondition = string.Empty;
            }
            else
            {
                properties.DestinationKeys = null;
            }

            // Without a calculation table, its condition is cleared.
            if (string.IsNullOrEmpty(properties.CalculationTableId))
            {
                properties.CalculationTableCondition = string.Empty;
            }


        }

        private void FixColumnProperties(ColumnDocumentProperties properties)
        {
            if (properties.DestinationValues == null || !properties.DestinationValues.Any())
            {
                return;
            }

            // Entries with NodeId 0 or FieldOrder 0 are dropped.
            properties
                .DestinationValues
                .RemoveAll(a => a.NodeId == 0 || a.FieldOrder == 0);

        }

        private void FixComputationalProperties(ComputationalDocumentProperties properties, bool editmode)
        {
            if (properties.SourceFieldFormulas == null || !properties.SourceFieldFormulas.Any())
            {
                return;
            }

            // A formula is kept only if it has a nonzero FieldOrder and either a Value or a
            // non-empty Formula.
            properties.SourceFieldFormulas.RemoveAll(a => a.FieldOrder == 0 || (a.Value == null && string.IsNullOrEmpty(a.Formula)));

            if (!editmode)
            {
                return;
            }

            // ArmotizationCalculation formulas and JArray values are re-parsed from their JSON
            // text into List<int>; for example, JArray [3,5] becomes a list holding 3 and 5.
            foreach (var formula in properties.SourceFieldFormulas.Where(a => a.ComputeType == ComputeType.ArmotizationCalculation || a.Value is Newtonsoft.Json.Linq.JArray))
            {
                formula.Value = JsonConvert.DeserializeObject<List<int>>(formula.Value.ToString());
            }
        }

        private void FixDeleteCostProperties(DeleteCostDocumentProperties properties)
        {
            if (properties.DestinationValues == null || !properties.DestinationValues.Any())
            {
                return;
            }

            // Entries with SourceFieldOrder 0 or DestinationFieldOrder 0 are dropped.
            properties
                .DestinationValues
                .RemoveAll(a => a.SourceFieldOrder == 0 || a.DestinationFieldOrder == 0);

        }
    }
}
