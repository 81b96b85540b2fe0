/*
 * Packages records with company, user and period details into a backup model saved as an encoded
 * file, and reads such uploads back into the same model; the generic type used on import must
 * match the one used on export for the data to deserialize.
 */
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.FileIO.Utility;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Domino.ServiceLayer
{
    public class BackupService : IBackupService
    {
        #region Constructor
        public BackupService()
        {

        }
        #endregion

        #region Backup
        public string Export<T>(MiniTokenData currentData, ControllerName dataSource, List<T> dataList) where T : class
        {
            var backupModel = new DataBackupModel<T>
            {
                BackupDate = DateTime.Now,
                CompanyId = currentData.Company.Id,
                CompanyType = currentData.Company.CompanyType,
                UserId = currentData.User.UserId,
                PeriodId = currentData.Period?.Id ?? 0,
                DataSource = dataSource,
                Data = dataList,
            };

            // Year, month and day are not zero-padded, so month 3 adds "3_"; only the day part
            // then goes through AddDateTimeToFileName.
            string date = $"{ backupModel.BackupDate.Year }_";
            date += $"{ backupModel.BackupDate.Month }_";
            date += $"{ $"{backupModel.BackupDate.Day}_".AddDateTimeToFileName() }";
            string fileName = $"export_{ date }.{ nameof(FileType.dbuf) }";

            var filePath = FileUtility.GenerateEncodedFile(backupModel, "Export", fileName);

            return filePath;
        }

        public DataBackupModel<T> Import<T>(UploadFileModel model) where T : class
        {
            if (model.FileType != FileType.Dominop)
            {
                // Other upload types get an empty model, not null or an exception.
                return new DataBackupModel<T>();
            }

            var backupModel = JsonConvert.DeserializeObject<DataBackupModel<T>>(FileUtility.ReadEncodedFile(model.FileBytes));
            return backupModel;
        }
        #endregion
    }
}
