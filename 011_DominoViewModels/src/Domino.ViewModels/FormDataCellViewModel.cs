/*
 * One cell of a form data row: its order, its value and a name kept out of JSON.
 */
namespace Domino.ViewModels
{
    using Domino.ViewModels.Contracts;
    using Newtonsoft.Json;
    public class FormDataCellViewModel : IExcelDynamicDataModel
    {
        [JsonIgnore]
        public string Name { get; set; }
        public int Order { get; set; }
        public object Value { get; set; }
    }
}
