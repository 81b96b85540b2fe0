/*
 * Records one sample of CPU and memory usage for an application server, with its sample time, as a
 * MongoDB document.
 */
using System;
using Domino.CommonResource.Contracts;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace Domino.DomainClasses.DocumentBaseModels
{
    public class LastSystemStatus : IMongoModel, ITimeCreated
    {
        public ObjectId Id { get; set; }
        public DateTime TimeCreated { get; set; }
        public float CpuUsage { get; set; }
        public float MemoryUsage { get; set; }
        public string AppServer { get; set; }

    }
}
