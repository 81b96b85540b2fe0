/*
 * Extends a cell binding with a template name, a decimal-separator flag and a display label
 * derived from the inherited Deterrent flag.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels
{
    public class CelLBindDescription : CellBind, IExcelDataModel
    {
        public string TableTemplateName { get; set; }
        public string DeterrentType
        {
            get
            {
                // False yields the negated label and true yields the plain one.
                if (!Deterrent)
                {
                    return "غیر بازدارنده";
                }
                return "بازدارنده";
            }
        }

        public bool DecimalWithSeparator { get; set; }
    }
}
