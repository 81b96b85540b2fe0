/*
 * SQL entity recording, for a user, a connection's folder name and whether that connection has
 * finished.
 */
using System.ComponentModel.DataAnnotations;
using Domino.CommonResource.Contracts;

namespace Domino.DomainClasses.DomainClasses
{
    public class ConnectionHistory : ISqlEntity
    {
        public int Id { get; set; }
        public int ConnectionId { get; set; }
        public string FolderName { get; set; }
        public bool Finished { get; set; }
        public string UserId { get; set; }
    }
}
