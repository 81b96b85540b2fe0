/*
 * Report template entity with title, table type, paper size and default grid dimensions, ordered
 * by Priority. It also carries lock state, and its cell content lives in the one-to-one
 * ReportContent row keyed by the same id.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;
using SortHelper.Attributes;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domino.DomainClasses
{
    public class ReportTemplate : CreateInfoBase,IIntegralIdHolder, ITitleHolder, ILockableEntity, ILockByUserInfo, IPriorityHolder, ISqlEntity
    {
        #region public Props

        public int Id { get; set; }
        public int PeriodId { get; set; }
        public string Title { get; set; }
        public TemplateTableType TemplateTableType { get; set; }
        public int Priority { get; set; }
        public int Code { get; set; }
        public PaperSize PaperSize { get; set; }
        public int DefaultRowNumber { get; set; }
        public int DefaultColumnNumber { get; set; }
        public AccountType? AccountType { get; set; }

        /// <summary>
        /// The sort helper knows this property by the alias folderName.
        /// </summary>
        [AliasSortProperty("folderName")]
        public int FolderId { get; set; }
        public bool Locked { get; set; }
        public DateTime? LockTime { get; set; }
        /// <summary>
        /// Not stored: only LockedByUserId persists, so LockedBy is null after loading unless code
        /// fills it in.
        /// </summary>
        [NotMapped]
        public string LockedBy { get; set; }        
        public string LockedByUserId { get; set; }
        

        public virtual ReportContent ReportContent { get; set; }

        #endregion
    }
}
