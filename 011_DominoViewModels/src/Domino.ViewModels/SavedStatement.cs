/*
 * A saved financial statement file record with id, file name, creation time, code, title,
 * description and pages, for ISavedFinancialStatement.
 */
using Domino.CommonResource.Contracts;
using System;

namespace Domino.ViewModels
{
    public class SavedStatement : ISavedFinancialStatement
    {
        public string Id { get; set; }

        public string FileName { get; set; }

        public DateTime TimeCreated { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Pages { get; set; }

    }
}
