/*
 * Receives a priority-change request and turns its payload into one of several typed models
 * through ConvertInputData. Each getter then overwrites selected ids on the result with the values
 * held on this wrapper. Those wrapper values take precedence over the payload, but only for the
 * fields a given getter copies; CompanyType and UserId are never copied here.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class ChangePriorityModel : ObjectReceiver
    {
        public int PeriodId { get; set; }
        public int CompanyId { get; set; }
        public CompanyType CompanyType { get; set; }
        public int ReferencePeriodId { get; set; }
        public string UserId { get; set; }

        /// <summary>
        /// Generic over the id type; only PeriodId is overwritten, so ReferencePeriodId keeps
        /// whatever the conversion produced.
        /// </summary>
        public ChangePriorityInPeriodModel<T> GetChangePriorityInPeriodModel<T>()
        {
            var model = this.ConvertInputData<ChangePriorityInPeriodModel<T>>();
            model.PeriodId = PeriodId;
            return model;
        }

        /// <summary>
        /// Only PeriodId is overwritten; AmountType and the other fields come from the payload.
        /// </summary>
        public ChangePriorityFiscalModel GetChangePriorityFiscalModel()
        {
            var model = this.ConvertInputData<ChangePriorityFiscalModel>();
            model.PeriodId = PeriodId;
            return model;
        }

        public MappingRuleChangePriorityModel GetMappingRuleChangePriorityModel()
        {
            var model = this.ConvertInputData<MappingRuleChangePriorityModel>();
            model.PeriodId = PeriodId;
            return model;
        }

        /// <summary>
        /// The dynamic table model is the only one here that also receives ReferencePeriodId,
        /// together with CompanyId and PeriodId.
        /// </summary>
        public DynamicTableChangePriorityModel GetDynamicTableChangePriorityModel()
        {
            var model = this.ConvertInputData<DynamicTableChangePriorityModel>();
            model.CompanyId = CompanyId;
            model.PeriodId = PeriodId;
            model.ReferencePeriodId = ReferencePeriodId;
            return model;
        }

        /// <summary>
        /// CompanyId and PeriodId are copied, ReferencePeriodId is not.
        /// </summary>
        public ConnectionChangePriorityModel GetConnectionChangePriorityModel()
        {
            var model = this.ConvertInputData<ConnectionChangePriorityModel>();
            model.CompanyId = CompanyId;
            model.PeriodId = PeriodId;
            return model;
        }
    }
}
