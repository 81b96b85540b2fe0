/*
 * Document model keyed by a MongoDB ObjectId rather than an integer.
 */
using MongoDB.Bson;

namespace Domino.CommonResource.Contracts
{
    public interface IMongoModel
    {
        ObjectId Id { get; set; }
    }
}
