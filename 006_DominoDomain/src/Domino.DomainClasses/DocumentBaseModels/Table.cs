/*
 * MongoDB document that defines a dynamic table: its code, name, folder, period, archive flags,
 * role and whether it serves as a pattern. The table's columns are held as a list of Field
 * entries. Each Field gives a column's name, order, data type and format, its primary and index
 * flags, and a list of selectable formats.
 */
using System;
using System.Collections.Generic;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.CommonResource.Enums.TableEnums;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using SortHelper.Attributes;

namespace Domino.DomainClasses.DocumentBaseModels
{
    public class Table : ICreatedByInfo, ITimeCreated, IMongoModel, IPriorityHolder, INoSqlEntity
    {
        /// <summary>
        /// BsonId makes this ObjectId the document's _id.
        /// </summary>
        [BsonId]
        public ObjectId Id { get; set; }
        public int Code { get; set; }
        public int Priority { get; set; }
        public string Name { get; set; }
        [AliasSortProperty("folderName")]
        public int FolderId { get; set; }
        public int PeriodId { get; set; }
        public bool Archived { get; set; }

        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
        public DateTime TimeCreated { get; set; }
        public List<Field> Fields { get; set; }
        public List<int> ArchivedPeriods { get; set; }
        public DynamicTableRole TableRole { get; set; }
        public bool IsPattern { get; set; }
    }


    /// <summary>
    /// Field has no key of its own and is stored embedded in the Table document.
    /// </summary>
    public class Field
    {
        public string Name { get; set; }
        public int Order { get; set; }
        public DataType DataType { get; set; }
        public string DataFormat { get; set; }
        public bool Primary { get; set; }
        public bool Index { get; set; }
        public List<CommonSelectItem<string>> DataFormats { get; set; }
    }
}
