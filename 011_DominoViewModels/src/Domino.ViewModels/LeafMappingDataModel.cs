/*
 * Row data for a leaf mapping, holding an id, code, account type, name and a balance kept as text.
 */
using Domino.CommonResource.Enums;
using Newtonsoft.Json;


namespace Domino.ViewModels
{
    public class LeafMappingDataModel
    {
        /// <summary>
        /// A new instance starts with Balance set to "0", and a value set later by an object
        /// initializer or a deserializer replaces it.
        /// </summary>
        public LeafMappingDataModel()
        {
            if (string.IsNullOrWhiteSpace(Balance))
            {
                Balance = "0";
            }
        }
        public int Id { get; set; }
        public string Code { get; set; }
        public AccountType AccountType { get; set; }
        public string Name { get; set; }
        public string Balance { get; set; }
    }
}
