/*
 * A batch of string key-value settings for one company, user and period, with permissions; the
 * settings list starts empty.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class SettingSetModel
    {
        public SettingSetModel()
        {
            Settings = new List<SettingKeyValue>();
        }
        public List<SettingKeyValue> Settings { get; set; }
        public int CompanyId { get; set; }
        public string UserId { get; set; }
        public int PeriodId { get; set; }
        public List<PermissionType> Permissions { get; set; }
    }

}
