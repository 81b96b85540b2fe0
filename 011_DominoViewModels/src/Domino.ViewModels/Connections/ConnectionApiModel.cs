/*
 * Connection data shaped for API callers: id, name, parameters with their defaults, and the owning
 * company.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ConnectionApiModel
    {
        public ConnectionApiModel()
        {
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public List<ConnectionParameterApiModel> Parameters { get; set; }

        public int CompanyId { get; set; }

        public string CompanyName { get; set; }
    }
}
