/*
 * Turns the received input into one of four typed import models through the inherited
 * ConvertInputData, then copies this object's own context fields onto the result. Each getter
 * copies a different set. The tree import gets period, company and company type. The upload model
 * gets none. The dynamic table gets period, reference period, company and user. The file group
 * gets company and user. The copy runs after the conversion, so these values replace any matching
 * values in the input.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class ImportFileModel : ObjectReceiver
    {
        public int PeriodId { get; set; }
        public int CompanyId { get; set; }
        public CompanyType CompanyType { get; set; }
        public string UserId { get; set; }
        public int ReferencePeriodId { get; set; }
        public TreeExcelImportModel GetTreeExcelImportModel()
        {
            var treeExcelImportModel = ConvertInputData<TreeExcelImportModel>();

            treeExcelImportModel.PeriodId = this.PeriodId;
            treeExcelImportModel.CompanyId = this.CompanyId;
            treeExcelImportModel.CompanyType = this.CompanyType;

            return treeExcelImportModel;
        }
        public UploadFileModel GetUploadFileModel()
        {
            var uploadFileModel = ConvertInputData<UploadFileModel>();

            return uploadFileModel;
        }
        public DynamicTableAddModel GetDynamicTableAddModel()
        {
            var dynamicTableAddModel = ConvertInputData<DynamicTableAddModel>();

            dynamicTableAddModel.PeriodId = this.PeriodId;
            dynamicTableAddModel.ReferencePeriodId = this.ReferencePeriodId;
            dynamicTableAddModel.CompanyId = this.CompanyId;

            dynamicTableAddModel.UserId = this.UserId;

            return dynamicTableAddModel;
        }

        public FormFileImportModel GetFileGroupImportModel()
        {
            var fileGroupImportModel = ConvertInputData<FormFileImportModel>();

            fileGroupImportModel.CompanyId = this.CompanyId;
            fileGroupImportModel.UserId = this.UserId;

            return fileGroupImportModel;
        }
    }
}
