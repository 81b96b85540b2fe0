/*
 * Stored connection built on ConnectionAddModel, adding an id and an Added flag.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using System.Linq;

namespace Domino.ViewModels
{
    [Validator(typeof(ConnectionViewModelValidator))]
    public class ConnectionViewModel : ConnectionAddModel, IAddedEntityModel
    {
        public int Id { get; set; }

        public bool Added { get; set; }
        
        //Read value from value collection and put it in default value
        public void ReadFromValueCollection()
        {
            // Expects _ConnectionProperties to be set. With PeriodId 7 and a collection entry
            // keyed "7" holding "100", DefaultValue becomes "100". A parameter without a "7" entry
            // keeps its current DefaultValue. This reverses
            // ConnectionAddModel.WriteToValueCollection.
            if (ControllerName == ControllerName.DynamicTable)
            {
                var connectionProperty = this._ConnectionProperties;
                var parameters = connectionProperty.Parameters.Where(a => a.ParameterType != ParameterType.File && a.ParameterType != ParameterType.String && a.DefaultValueCollection.Any()).ToList();
                if (parameters.Any())
                {
                    foreach (var item in parameters)
                    {
                        var defaultValue = item.DefaultValueCollection.FirstOrDefault(a => a.Key == string.Format("{0}", PeriodId));
                        if (defaultValue != null)
                        {
                            item.DefaultValue = defaultValue.Value;
                        }
                    }
                    // Runs only when at least one parameter qualified. It points
                    // ConnectionProperties at the same object _ConnectionProperties holds.
                    ConnectionProperties = connectionProperty;
                }
            }
        }
    }
}
