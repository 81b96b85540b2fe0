/*
 * MongoDB document storing one company setting value under a CompanySettingKey, together with its
 * action and who created it.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using MongoDB.Bson;

namespace Domino.DomainClasses
{
    public class SettingItem : ICreatedByInfo, IMongoModel
    {
        public ObjectId Id { get; set; }
        public CompanySettingKey Key { get; set; }
        public string Value { get; set; }
        public ActionName ActionName { get; set; }
        public string CreatedByUserId { get;  set; }
        public int CreatedByCategoryId { get;  set; }
    }
}
