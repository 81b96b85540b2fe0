
/*
 * Receives a state-type change request and turns its payload into the typed model a caller needs
 * through ConvertInputData. Some getters return the converted model as it is, while others
 * overwrite period, company or user fields with the values held on this wrapper. Where a field is
 * copied, the wrapper's value replaces whatever the payload carried, so the wrapper must be filled
 * before a getter is called.
 */
namespace Domino.ViewModels
{
    using Domino.CommonResource.Enums;
    public class ChangeStateTypeModel : ObjectReceiver
    {
        public int PeriodId { get; set; }
        public string UserId { get; set; }
        public int CompanyId { get; set; }
        public CompanyType CompanyType { get; set; }
        public int ReferencePeriodId { get; set; }

        /// <summary>
        /// Returns the converted model unchanged; no wrapper field is copied.
        /// </summary>
        public BaseChangeStateTypeModel<string> GetBaseChangeStateTypeModelWithStringId()
        {
            return this.ConvertInputData<BaseChangeStateTypeModel<string>>();
        }

        /// <summary>
        /// Same as the string-id variant, but for int ids.
        /// </summary>
        public BaseChangeStateTypeModel<int> GetBaseChangeStateTypeModelWithIntId()
        {
            return this.ConvertInputData<BaseChangeStateTypeModel<int>>();
        }

        /// <summary>
        /// PeriodId and ReferencePeriodId are copied; CompanyId is not.
        /// </summary>
        public DynamicTableChangeStateModel GetDynamicTableChangeStateModel()
        {
            var model = this.ConvertInputData<DynamicTableChangeStateModel>();
            model.PeriodId = PeriodId;
            model.ReferencePeriodId = ReferencePeriodId;
            return model;
        }

        /// <summary>
        /// This and the string-id variant differ only in id type; each copies just PeriodId.
        /// </summary>
        public ChangeStateTypeInPeriodModel<int> GetChangeStateTypeInPeriodModelWithIntId()
        {
            var model = this.ConvertInputData<ChangeStateTypeInPeriodModel<int>>();
            model.PeriodId = PeriodId;
            return model;
        }

        public ChangeStateTypeInPeriodModel<string> GetChangeStateTypeInPeriodModelWithStringId()
        {
            var model = this.ConvertInputData<ChangeStateTypeInPeriodModel<string>>();
            model.PeriodId = PeriodId;
            return model;
        }

        /// <summary>
        /// Nothing is copied, so the fiscal model's fields come entirely from the payload.
        /// </summary>
        public ChangeStateTypeFiscalModel GetChangeStateTypeFiscalModel()
        {
            var model = this.ConvertInputData<ChangeStateTypeFiscalModel>();
            return model;
        }

        /// <summary>
        /// The adjustment model receives the most context: period, company id and type, and user
        /// id.
        /// </summary>
        public AdjustmentChangeStateTypeModel GetAdjustmentChangeStateTypeModel()
        {
            var model = this.ConvertInputData<AdjustmentChangeStateTypeModel>();
            model.PeriodId = PeriodId;
            model.CompanyId = CompanyId;
            model.CompanyType = CompanyType;
            model.UserId = UserId;
            return model;
        }
    }
}
