
/*
 * Receives a uniqueness-check request and deserializes the text of its InputData with Json.NET and
 * the inherited SerializerSettings into the model for periods, properties or adjustment items.
 */
namespace Domino.ViewModels
{
    using Newtonsoft.Json;
    public class UniquenessCheckModel : ObjectReceiver
    {
        public int PeriodId { get; set; }
        public int CompanyId { get; set; }

        public PeriodUniquenessCheckModel GetPeriodUniquenessCheckModel()
        {
            // Only the period model gets a value from this wrapper; CompanyId is set after
            // deserializing, so it overrides the payload.
            var model = JsonConvert.DeserializeObject<PeriodUniquenessCheckModel>(InputData.ToString(), SerializerSettings);
            model.CompanyId = CompanyId;
            return model;
        }
        public int ReferencePeriodId { get; set; }
        public PropertyUniquenessCheckModel GetPropertyUniquenessCheckModel()
        {
            return JsonConvert.DeserializeObject<PropertyUniquenessCheckModel>(InputData.ToString(), SerializerSettings);
        }

        public AdjustmentItemUniquenessCheckModel GetAdjustmentItemUniquenessCheckModel()
        {
            return JsonConvert.DeserializeObject<AdjustmentItemUniquenessCheckModel>(InputData.ToString(), SerializerSettings);
        }
    }
}
