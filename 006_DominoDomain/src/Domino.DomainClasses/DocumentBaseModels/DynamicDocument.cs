/*
 * MongoDB document describing a dynamic document, with its period, folder, state, type, properties
 * and calculation status. Stored fields that map to no property are collected in ExtraElements.
 * Because the class implements ISupportInitialize, the BSON serializer calls BeginInit and EndInit
 * around deserialization. EndInit turns a stored "TableId" field into computational document
 * properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Domino.CommonResource;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using SortHelper.Attributes;

namespace Domino.DomainClasses.DocumentBaseModels
{
    public class DynamicDocument : ICreatedByInfo, ITimeCreated, IMongoModel, ISupportInitialize, IPriorityHolder, INoSqlEntity
    {
        [BsonId]
        public ObjectId Id { get;  set; }
        
        public int PeriodId { get; set; }
        public string Title { get; set; }
        public int Code { get; set; }
        public int Priority { get; set; }
        public string Description { get; set; }
        [AliasSortProperty("folderName")]
        public int FolderId { get; set; }
        public string Folder { get; set; }
        public StateType StateType { get; set; }
        public DynamicDocumentType DynamicDocumentType { get; set; }
        public IDocumentProperties DocumentProperties { get; set; }
        public DocumentCalculationState DocumentCalculationState { get; set; }
        /// <summary>
        /// The date is converted to local time when it is read back.
        /// </summary>
        [BsonDateTimeOptions(Kind = DateTimeKind.Local)]
        public DateTime? LastCalculationDate { get; set; }
        [AliasSortProperty("createByUser")]

        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
        [BsonDateTimeOptions(Kind = DateTimeKind.Local)]
        public DateTime TimeCreated { get; set; }

        /// <summary>
        /// Receives every stored element with no matching property, and is written back on save.
        /// </summary>
        [BsonExtraElements]
        public IDictionary<string, object> ExtraElements { get; set; }

        public void BeginInit()
        {
        }
        /// <summary>
        /// EndInit returns early when no extra elements were read.
        /// </summary>
        public void EndInit()
        {
            if (ExtraElements == null)
            {
                return;
            }
            object sourceTableId;
            // The cast assumes the stored TableId is a string; any other stored type makes this
            // cast throw.
            if (ExtraElements.TryGetValue("TableId", out sourceTableId))
            {
                // The key is removed so that the next save does not write it back as a loose field
                // beside the new properties.
                ExtraElements.Remove("TableId");
                DynamicDocumentType = DynamicDocumentType.Computational;
                DocumentProperties = new ViewModels.ComputationalDocumentProperties { SourceTableId = (string)sourceTableId };
            }

        }
    }
}
