/*
 * Request for a table template by code, together with the amount type to show.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class TableTemplateApiGetModel
    {
        public int Code { get; set; }
        public AmountType AmountType { get; set; }
    }
}
