/*
 * SQL entity for a tagged source cell in a report template within a period. Its cell list is
 * stored as JSON text in Content: Cells parses that text on each read, and UpdateContent
 * serializes a list back into it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Newtonsoft.Json;

namespace Domino.DomainClasses.DomainClasses
{
    public class LinkSource : ISqlEntity
    {
        public int Id { get; set; }
        public string Tag { get; set; }
        public int PeriodId { get; set; }
        public int ReportTemplateId { get; set; }
        public string CellAddress { get; set; }
        public CellValueType CellValueType { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// IgnoreAndPopulate leaves default-valued members out when writing. When reading, it fills
        /// any missing members with their default values.
        /// </summary>
        [NotMapped]
        private readonly JsonSerializerSettings _setting = new JsonSerializerSettings
        {
            DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate
        };

        [NotMapped]
        public List<TableTemplateLinkSourceCell> Cells
        {
            // Each read builds a new list from Content, so edits to the returned cells are lost
            // unless they are passed to UpdateContent.
            get
            {
                var cells = Content.ListFromJson<TableTemplateLinkSourceCell>(_setting);
                cells.ForEach(a =>
                {
                    a.FixExtraParam();
                });
                return cells;
            }
        }

        public void UpdateContent(List<TableTemplateLinkSourceCell> model)
        {
            // UpdateContent replaces Content entirely and uses the same settings as the read path.
            var content = model.ListToJson(_setting);
            Content = content;
        }
    }
}
