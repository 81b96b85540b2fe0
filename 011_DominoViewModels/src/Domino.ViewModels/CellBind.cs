/*
 * Describes a binding between a first cell and a second cell identified by a template number, with
 * an error rate and a deterrent flag.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class CellBind
    {
        public CellBind()
        {
            // No property is set yet when this runs, so ErrorRate always starts as "0";
            // initializers and deserializers may overwrite it afterwards.
            if (string.IsNullOrEmpty(ErrorRate))
            {
                ErrorRate = "0";
            }
        }
        public string Title { get; set; }
        public string FirstCell { get; set; }
        public int SecondTemplate { get; set; }
        public string SecondCell { get; set; }
        public string ErrorRate { get; set; }
        public bool Deterrent { get; set; }
    }
}
