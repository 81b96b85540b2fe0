/*
 * MongoDB document tracking a long-running process for a user, company and period. It holds the
 * process type, status, input and output data, and progress fields such as percent, remaining
 * seconds and refresh interval, along with the name of the application server.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using MongoDB.Bson;
using System;

namespace Domino.DomainClasses
{
    public class ProcessingItem : IMongoModel, ITimeCreated
    {
        public ObjectId Id { get; set; }
        public string Title { get; set; }
        public string InputData { get; set; }
        public string OutputData { get; set; }
        public ProcessType ProcessType { get; set; }
        public ProcessStatus ProcessStatus { get; set; }
        public bool Closed { get; set; }
        public int Percent { get; set; }
        public long RemainingSeconds { get; set; }
        public int IncrementValue { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public long RefershSeconds { get; set; }
        public string UserId { get;  set; }
        public int CompanyId { get;  set; }
        public int PeriodId { get;  set; }
        public DateTime TimeCreated { get; set; }
        public string AppServer { get; set; }
    }
}
