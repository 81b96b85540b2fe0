/*
 * Wraps a list of reference-type records with the user, company, company type, period, backup date
 * and source controller they were backed up from.
 */
#region using

using System;
using System.Collections.Generic;
using Domino.CommonResource.Enums;

#endregion

namespace Domino.ViewModels
{
	public class DataBackupModel<T> where T : class
	{
		public string UserId { get; set; }
		public int CompanyId { get; set; }
		public CompanyType CompanyType { get; set; }
		public int PeriodId { get; set; }
		public DateTime BackupDate { get; set; }
		public ControllerName DataSource { get; set; }
		public List<T> Data { get; set; }
	}
}
