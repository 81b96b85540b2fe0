/*
 * Holds the data for creating a connection and turns its untyped ConnectionProperties into a
 * ModuleConnectionProperties. ModuleConnectionProperties() prefers an already set
 * _ConnectionProperties. Otherwise it parses ConnectionProperties as JSON and, for dynamic table
 * connections, moves each eligible parameter's default value into a collection entry keyed by
 * PeriodId. Properties turns that result back into a JSON string. Properties, PeriodId and
 * _ConnectionProperties are left out of JSON.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using Newtonsoft.Json;
using System;
using Domino.CommonResource.Contracts;
using System.Linq;

namespace Domino.ViewModels
{
    [Validator(typeof(ConnectionAddValidator))]
    public class ConnectionAddModel : ICreatedByInfo, ITimeCreated, INameHolder
    {
        public string Name { get; set; }

        public int Priority { get; set; }

        public ControllerName ControllerName { get; set; }

        /// <summary>
        /// The value's ToString() text is what gets parsed as JSON, so it must hold the JSON of a
        /// ModuleConnectionProperties.
        /// </summary>
        public object ConnectionProperties { get; set; }

        /// <summary>
        /// Computed on each read, so while _ConnectionProperties is unset every read parses
        /// ConnectionProperties again.
        /// </summary>
        [JsonIgnore]
        public string Properties => GetRightProperties();

        [JsonIgnore]
        public int PeriodId { get; set; }

        #region ICreatedByInfo

        public string CreatedByUserId { get; set; }

        public int CreatedByCategoryId { get; set; }

        #endregion

        #region ITimeCreated

        public DateTime TimeCreated { get; set; }

        #endregion

        [JsonIgnore]
        public ModuleConnectionProperties _ConnectionProperties { get; set; }

        /// <summary>
        /// The parsed copy is not stored in _ConnectionProperties, so each call builds and rewrites
        /// a fresh object. A null ConnectionProperties yields an empty instance whose Parameters is
        /// not set.
        /// </summary>
        public ModuleConnectionProperties ModuleConnectionProperties()
        {
            var connectionProperty = new ModuleConnectionProperties();
            if (_ConnectionProperties != null)
            {
                return _ConnectionProperties;
            }

            if (ConnectionProperties == null)
                return connectionProperty;

            connectionProperty = JsonConvert.DeserializeObject<ModuleConnectionProperties>(ConnectionProperties.ToString());

            WriteToValueCollection(connectionProperty);

            return connectionProperty;
        }

        public string GetRightProperties()
        {
            return JsonConvert.SerializeObject(ModuleConnectionProperties());
        }

        /// <summary>
        /// Only DynamicTable connections are changed. With PeriodId 7 and a non-File, non-String
        /// parameter whose DefaultValue is "100", the entry keyed "7" is added or overwritten with
        /// "100" and DefaultValue becomes empty. Parameters with an empty DefaultValue are skipped,
        /// so an existing period entry survives.
        /// </summary>
        private void WriteToValueCollection(ModuleConnectionProperties property)
        {
            if (ControllerName == ControllerName.DynamicTable)
            {
                //Get all parameters with countable result and add the set Period to their default value collection
                var parameters = property.Parameters.Where(a => a.ParameterType != ParameterType.File && a.ParameterType != ParameterType.String && !string.IsNullOrEmpty(a.DefaultValue)).ToList();
                if (parameters.Any())
                {
                    foreach (var item in parameters)
                    {
                        var defaultValue = item.DefaultValueCollection.FirstOrDefault(a => a.Key == string.Format("{0}", PeriodId));
                        if (defaultValue == null)
                        {
                            item.DefaultValueCollection.Add(new KeyValuePair()
                            {
                                Key = string.Format("{0}", PeriodId),
                                Value = item.DefaultValue
                            });
                        }
                        else
                        {
                            defaultValue.Value = item.DefaultValue;
                        }
                        // After this the value lives only in the period entry;
                        // ConnectionViewModel.ReadFromValueCollection copies it back for a given
                        // period.
                        item.DefaultValue = "";
                    }
                }
            }
        }
    }
}
