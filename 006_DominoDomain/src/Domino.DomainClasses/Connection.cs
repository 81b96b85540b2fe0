/*
 * Entity for a named, ordered connection of a controller. Its settings are stored as a JSON string
 * in Properties and read through ConnectionProperties.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;
using Domino.ViewModels;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domino.DomainClasses
{
    public class Connection : CreateInfoBase, IIntegralIdHolder, INameHolder, IPriorityHolder, ISqlEntity
    {
        public int Id { get; set; }
        public ControllerName ControllerName { get; set; }
        public string Name { get; set; }
        public int Priority { get; set; }
        public string Properties { get; set; }
        [NotMapped]
        public ModuleConnectionProperties ConnectionProperties
        {
            get
            {
                // Deserialized on every read, so edits to the returned object are not saved back
                // to Properties.
                return JsonConvert.DeserializeObject<ModuleConnectionProperties>(Properties);
            }
        }
    }
}
