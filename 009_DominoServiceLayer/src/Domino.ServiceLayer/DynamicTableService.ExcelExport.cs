/*
 * Exports a dynamic table's filtered rows to an .xlsx file and returns that file's path.
 * GetDynamicTableExcel picks one export method from which ids and document type the request
 * carries. Each export method loads the table scheme with FindScheme, builds a MongoDB filter and
 * ANDs it with an optional search filter. It then hands off to WriteDynamicTableExcel, which
 * counts matches and streams the rows in 250,000-row pages into worksheets of up to 1,000,000 rows
 * each. The caller's FilterModel is reused as the paging state, so its PageSize and PageNumber are
 * overwritten during an export.
 */
using AutoMapper;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.TableEnums;
using Domino.CommonResource.Patterns;
using Domino.DomainClasses;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.FileIO.Excel;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using Table = Domino.DomainClasses.DocumentBaseModels.Table;
using Domino.CommonResource.Enums.DynaimcTableEnums;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        #region private fetch methods

        private ReturnModel<string> WriteDynamicTableExcel(FilterModel model, TableViewModel expenseCenterTableScheme,
            FilterDefinition<BsonDocument> filter, List<int> columns, int periodId, int referencePeriodId)
        {
            // Fields are sorted by Order before filtering, so columnList, the header row and each
            // data item's positional values stay in the same order; a null columns list keeps
            // every field, otherwise only fields whose Order appears in it.
            var columnList = expenseCenterTableScheme.Fields
                .OrderBy(q => q.Order)
                .Where(q => columns == null || columns.Contains(q.Order))
                .ToList();

            // ToDictionary throws on duplicate keys, so every selected field must have a unique
            // Order.
            var columnTitlesList = columnList.ToDictionary(q => q.Order, w => w.FieldName);

            var returnModel = new ReturnModel<string>();

            // Counting uses the period ids stored on the scheme, while rows are fetched later with
            // the periodId and referencePeriodId parameters, which callers such as
            // ExportCalculationTable set differently.
            var dataCount = CountMatchingDocuments(expenseCenterTableScheme.Code, expenseCenterTableScheme.PeriodId,
                expenseCenterTableScheme.ReferencePeriodId, filter);
            // When nothing matches, no file is created and the result carries only the empty-file
            // error code, with Model left unset.
            if (dataCount == 0)
            {
                returnModel.Errors.Add(new ErrorMessage
                {
                    Code = ErrorCodes.LoadPdfEmptyFileError
                });
                return returnModel;
            }

            var dataSegmentSize = 250000;
            var dataSegmentCount = GetDataSegmentCount(dataCount, dataSegmentSize);

            var fileName = expenseCenterTableScheme.Name.AddDateTimeToFileName().SpacesToHyphen() + ".xlsx";
            var directory = HostingEnvironment.MapPath(TableConfigData.TableSchemaPath);
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            // The file is written under the mapped schema path, and the returned Model is the
            // unmapped virtual path plus the same file name.
            var filepath = HostingEnvironment.MapPath(TableConfigData.TableSchemaPath + fileName);
            // Files in the directory that match the pattern built from TableConfigData.Title and
            // the table name are deleted before the new workbook is created.
            string[] files = System.IO.Directory.GetFiles(
                directory,
                string.Format(TableConfigData.Title, expenseCenterTableScheme.Name));
            foreach (string file in files)
            {
                System.IO.File.Delete(file);
            }

            using (var spreadSheet =
                SpreadsheetDocument.Create(filepath, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = spreadSheet.AddWorkbookPart();
                OpenXmlWriterHelper excelWriter = new OpenXmlWriterHelper();

                // The stylesheet is saved first, because the style indexes passed to
                // WriteCellValueSax below refer to it.
                excelWriter.SaveCustomStylesheet(workbookPart);

                workbookPart.Workbook = new Workbook();

                Sheets sheets = workbookPart.Workbook.AppendChild<Sheets>(new Sheets());
                // The first worksheet part and sheet entry are created before the loop, so the
                // workbook always has sheet "Report 1"; iteration 0 writes into it rather than
                // adding another.
                WorksheetPart firstWorksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                Sheet sheet = new Sheet()
                {
                    Id = workbookPart.GetIdOfPart(firstWorksheetPart),
                    SheetId = 1,
                    Name = "Report 1"
                };
                sheets.Append(sheet);

                // Each sheet holds at most 1,000,000 data rows, which stays under Excel's
                // 1,048,576-row limit with room for the header row.
                var sheetCount = GetDataSegmentCount(dataCount, 1000000);
                var skiper = 0;
                // Pages per sheet: 1,000,000 / 250,000 = 4.
                var takerSegment = 1000000 / dataSegmentSize;

                for (var i = 0; i < sheetCount; i++)
                {
                    // skiper is the number of pages already consumed by earlier sheets, for
                    // example sheet index 2 starts after 2 × 4 = 8 pages.
                    skiper = i * takerSegment;
                    WorksheetPart worksheetPart;
                    if (i == 0)
                    {
                        worksheetPart = firstWorksheetPart;
                    }
                    else
                    {
                        worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                        // Later sheets are numbered from 2 upward, with SheetId matching the
                        // number in the name, for example i = 1 gives SheetId 2 and "Report 2".
                        sheet = new Sheet()
                        {
                            Id = workbookPart.GetIdOfPart(worksheetPart),
                            SheetId = Convert.ToUInt32(i + 1),
                            Name = "Report " + (i + 1)
                        };
                        sheets.Append(sheet);
                    }

                    // OpenXmlWriter streams the XML into the part instead of building a DOM, so
                    // memory stays bounded; every WriteStartElement must be matched by a
                    // WriteEndElement in reverse order.
                    using (OpenXmlWriter writer = OpenXmlWriter.Create(worksheetPart, Encoding.UTF8))
                    {
                        Worksheet workSheet = new Worksheet();

                        writer.WriteStartElement(workSheet);
                        writer.WriteStartElement(new SheetData());
                        writer.WriteStartElement(new Row());
                        // The header row writes field names in Order sequence, matching the column
                        // order used for data cells.
                        foreach (var item in columnTitlesList)
                        {
                            excelWriter.WriteCellValueSax(writer, item.Value);
                        }

                        writer.WriteEndElement();

                        for (var s = 0; s < takerSegment; s++)
                        {
                            model.PageSize = dataSegmentSize;
                            // Page numbers are 1-based: sheet 0 reads pages 1 to 4 and sheet 1
                            // reads pages 5 to 8; once the data runs out, remaining pages return
                            // no rows and write nothing.
                            model.PageNumber = s + skiper + 1;
                            var data = GetTableRows(expenseCenterTableScheme, filter, model, columns, periodId,
                                referencePeriodId);
                            foreach (var dataItem in data)
                            {
                                writer.WriteStartElement(new Row());
                                // Column j of the row uses columnList[j] for its type and
                                // dataItem[j] for its value, so the row values from GetTableRows
                                // must follow the same field order.
                                for (var j = 0; j < columnTitlesList.Count; j++)
                                {
                                    var item = columnList[j];
                                    switch (item.DataType)
                                    {
                                        case DataType.String:
                                        // Dates are written as string cells, so Excel shows the
                                        // text as formatted by the data layer rather than a date
                                        // serial.
                                        case DataType.DateTime:
                                            excelWriter.WriteCellValueSax(writer, dataItem[j],
                                                CellValues.String);
                                            break;
                                        case DataType.Money:
                                            // Money fields whose DataFormat matches IntMoneyFormat
                                            // pass 2 as the last argument to WriteCellValueSax,
                                            // and all other money formats pass 1; both are written
                                            // as numeric cells.
                                            if (Regex.IsMatch(item.DataFormat,
                                                DynamicTablesPatterns.IntMoneyFormat))
                                            {
                                                excelWriter.WriteCellValueSax(writer, dataItem[j],
                                                    CellValues.Number, 2);
                                            }
                                            else
                                            {
                                                excelWriter.WriteCellValueSax(writer, dataItem[j],
                                                    CellValues.Number, 1);
                                            }
                                            break;
                                        default:
                                            excelWriter.WriteCellValueSax(writer, dataItem[j]);
                                            break;
                                    }
                                }

                                writer.WriteEndElement();
                            }
                        }

                        // These two closes end SheetData and then Worksheet, the reverse of the
                        // order in which they were opened.
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.Close();
                    }
                }
            }

            returnModel.Model = TableConfigData.TableSchemaPath + fileName;
            if (string.IsNullOrEmpty(returnModel.Model))
            {
                returnModel.Errors.Add(new ErrorMessage
                {
                    Code = ErrorCodes.SaveFileError
                });
            }

            return returnModel;
        }

        /// <summary>
        /// Counts documents matching the filter in the dynamic collection selected by table code,
        /// period and reference period.
        /// </summary>
        private long CountMatchingDocuments(int code, int periodId, int referencePeriodId, FilterDefinition<BsonDocument> filter)
        {
            return GetDynamicCollection(code, periodId, referencePeriodId).CountDocuments(filter);
        }

        /// <summary>
        /// Reads one page of a table, with sorting and skip taken from the FilterModel, and
        /// projects to the requested columns when a list is given.
        /// </summary>
        private List<BsonDocument> QueryTablePage(int code, int periodId, int referencePeriodId, FilterDefinition<BsonDocument> filter,
            FilterModel model, List<int> columns)
        {
            var sort = BuildSortDefinition(model.SortProperty, model.SortDirection);
            // The skip count comes from the page number and page size, so PageNumber must already
            // be 1-based in the same way WriteDynamicTableExcel sets it.
            var skip = CalculateSkipCount(model.PageNumber, model.PageSize);
            ProjectionDefinition<BsonDocument> projection = null;
            // An empty columns list also produces a null projection from BuildProjection, so it
            // returns whole documents just like a null list.
            if (columns != null)
            {
                projection = BuildProjection(columns);
            }

            if (projection == null)
            {
                // AllowDiskUse lets the server spill the sort to disk when it exceeds the
                // in-memory limit; Match, Sort, Skip and Limit run in that order so each page is a
                // slice of the sorted result.
                var aggregate = GetDynamicCollection(code, periodId, referencePeriodId)
                    .Aggregate(new AggregateOptions { AllowDiskUse = true })
                    .Match(filter)
                    .Sort(sort)
                    .Skip(skip)
                    .Limit(model.PageSize);
                return aggregate.ToList();
            }
            else
            {
                var aggregate = GetDynamicCollection(code, periodId, referencePeriodId)
                    .Aggregate(new AggregateOptions { AllowDiskUse = true })
                    .Match(filter)
                    .Sort(sort)
                    .Skip(skip)
                    .Limit(model.PageSize)
                    .Project(projection);
                return aggregate.ToList();
            }
        }

        /// <summary>
        /// Builds one Include per column id by formatting TableConfigData.DataItem with the id; the
        /// first id starts the projection from the builder and later ids are chained onto it.
        /// </summary>
        private ProjectionDefinition<BsonDocument> BuildProjection(List<int> columnIds)
        {
            var builder = Builders<BsonDocument>.Projection;
            ProjectionDefinition<BsonDocument> projection = null;
            foreach (var columnId in columnIds)
            {
                projection = projection == null
                    ? builder.Include(string.Format(TableConfigData.DataItem, columnId))
                    : projection.Include(string.Format(TableConfigData.DataItem, columnId));
            }

            return projection;
        }


        #endregion

        #region public methods


        public ReturnModel<string> GetDynamicTableExcel(DynamicTableExcelModel model)
        {
            // The empty-string result is returned with no errors when the request names no table.
            ReturnModel<string> returnModel = new ReturnModel<string> { Model = string.Empty };
            // detect the type of document to show separate function for each of them
            if (!string.IsNullOrEmpty(model.ExpenseCenterTableId))
            {
                return ExportExpenseCenterTable(model);
            }
            else if (!string.IsNullOrEmpty(model.CalculationTableId))
            {
                return ExportCalculationTable(model);
            }
            else if (model.DynamicDocumentType == DynamicDocumentType.Journal)
            {
                return ExportSourceTable(model);
            }
            else if (!string.IsNullOrEmpty(model.SourceTableId) && (model.DynamicDocumentType == DynamicDocumentType.Template || model.DynamicDocumentType == DynamicDocumentType.Menu))
            {
                return ExportMappedTreeTable(model);
            }
            else if (!string.IsNullOrEmpty(model.SourceTableId))
            {
                return ExportAggregatedTable(model);
            }
            else
            {
                return returnModel;
            }
        }


        /// <summary>
        /// Exports an expense center table filtered against one row of its source table; an unknown
        /// scheme yields an empty result with no errors.
        /// </summary>
        private ReturnModel<string> ExportExpenseCenterTable(DynamicTableExcelModel model)
        {
            var expenseCenterTableScheme = FindScheme(model.ExpenseCenterTableId, model.PeriodId, model.ReferencePeriodId);
            if (expenseCenterTableScheme == null)
            {
                return new ReturnModel<string>();
            }
            var sourceScheme = FindScheme(model.SourceTableId, model.PeriodId, model.ReferencePeriodId);
            // The source row is looked up by its RowId; if none is found, FirstOrDefault passes
            // null on to BuildTableFilter.
            var sourceRow = GetDynamicCollection(sourceScheme.Code, model.PeriodId, model.ReferencePeriodId)
                .Find(new BsonDocument(new BsonElement(DynamicTitles.RowId, ObjectId.Parse(model.SourceRowId))))
                .FirstOrDefault();
            var filter = BuildTableFilter(expenseCenterTableScheme.Fields, sourceScheme, model.ExpenseCenterTableCondition,
                model.PeriodId, model.ReferencePeriodId, sourceRow, model.DestinationAccountCode, model.DestinationAccountCodeWithFlow);
            var filter1 = BuildSearchFilter(expenseCenterTableScheme.Fields, model.SimpleSearchKey);
            // The search filter is optional; when present it is ANDed onto the table filter, so
            // both must match.
            if (filter1 != null)
                filter = filter & filter1;

            return WriteDynamicTableExcel(model, expenseCenterTableScheme, filter, model.Columns, model.PeriodId,
                model.ReferencePeriodId);
        }

        /// <summary>
        /// Calculation tables use two period pairs: the source pair shapes the filter, and the
        /// calculation pair is passed to the writer for reading rows.
        /// </summary>
        private ReturnModel<string> ExportCalculationTable(DynamicTableExcelModel model)
        {
            var calculationScheme = FindScheme(model.CalculationTableId, model.PeriodId, model.ReferencePeriodId);
            if (calculationScheme == null)
            {
                return new ReturnModel<string>();
            }
            // Both pairs are derived from the request's own period ids plus the calculation or
            // source period id.
            var calculationPeriodAndReference = GetAggregationCalculationPeriodAndReference(model.CalculationPeriodId, model.PeriodId, model.ReferencePeriodId);
            var sourcePeriodAndReference = GetAggregationSourcePeriodAndReference(model.SourcePeriodId, model.PeriodId, model.ReferencePeriodId);
            var sourceScheme = FindScheme(model.SourceTableId, model.PeriodId, model.ReferencePeriodId);
            var filter = BuildRowMatchFilter(calculationScheme, sourceScheme, model.SourceRowId,
                model.CalculationTableCondition, sourcePeriodAndReference.Item1,
                sourcePeriodAndReference.Item2);
            var filter1 = BuildSearchFilter(calculationScheme.Fields, model.SimpleSearchKey);
            if (filter1 != null)
                filter = filter & filter1;

            return WriteDynamicTableExcel(model, calculationScheme, filter, model.Columns,
                calculationPeriodAndReference.Item1, calculationPeriodAndReference.Item2);
        }

        /// <summary>
        /// Journal exports filter the source table only by its condition at the request's period.
        /// </summary>
        private ReturnModel<string> ExportSourceTable(DynamicTableExcelModel model)
        {
            var sourceTableScheme = FindScheme(model.SourceTableId, model.PeriodId, model.ReferencePeriodId);
            if (sourceTableScheme == null)
            {
                return new ReturnModel<string>();
            }
            var filter = BuildConditionFilter(sourceTableScheme, model.SourceTableCondition, model.PeriodId);
            var filter1 = BuildSearchFilter(sourceTableScheme.Fields, model.SimpleSearchKey);
            if (filter1 != null)
                filter = filter & filter1;
            return WriteDynamicTableExcel(model, sourceTableScheme, filter, model.Columns, model.PeriodId,
                model.ReferencePeriodId);
        }

        /// <summary>
        /// Template and Menu exports restrict rows by tree mapping and document code.
        /// </summary>
        private ReturnModel<string> ExportMappedTreeTable(DynamicTableExcelModel model)
        {
            var sourceTableScheme = FindScheme(model.SourceTableId, model.PeriodId, model.ReferencePeriodId);
            if (sourceTableScheme == null)
            {
                return new ReturnModel<string>();
            }
            var nodeIdList = new List<string>();
            // The tree branch is resolved only when TreeId is set and non-zero and node ids are
            // given; otherwise an empty node list is passed to BuildRoleFilter.
            if (model.TreeId != null && model.TreeId != 0 && model.NodeIdList != null && CollectionHelpers.HasItems(model.NodeIdList))
            {
                nodeIdList = mappingService.GetMappingOnTreeBranch(model.PeriodId, model.TreeId.Value, model.NodeIdList);
            }
            var filter = BuildRoleFilter(sourceTableScheme, nodeIdList, model.SourceTableCondition, model.PeriodId, model.DocumentCode);
            var filter1 = BuildSearchFilter(sourceTableScheme.Fields, model.SimpleSearchKey);
            if (filter1 != null)
                filter = filter & filter1;
            return WriteDynamicTableExcel(model, sourceTableScheme, filter, model.Columns, model.PeriodId,
                model.ReferencePeriodId);
        }

        /// <summary>
        /// Aggregated exports read the source table at the period pair derived from SourcePeriodId;
        /// its first item is used both for the condition filter and as the row period.
        /// </summary>
        private ReturnModel<string> ExportAggregatedTable(DynamicTableExcelModel model)
        {
            var sourceTableScheme = FindScheme(model.SourceTableId, model.PeriodId, model.ReferencePeriodId);
            if (sourceTableScheme == null)
            {
                return new ReturnModel<string>();
            }
            var sourcePeriodAndReference = GetAggregationSourcePeriodAndReference(model.SourcePeriodId, model.PeriodId, model.ReferencePeriodId);
            var filter = BuildConditionFilter(sourceTableScheme, model.SourceTableCondition, sourcePeriodAndReference.Item1);
            var filter1 = BuildSearchFilter(sourceTableScheme.Fields, model.SimpleSearchKey);
            if (filter1 != null)
                filter = filter & filter1;
            return WriteDynamicTableExcel(model, sourceTableScheme, filter, model.Columns, sourcePeriodAndReference.Item1,
                sourcePeriodAndReference.Item2);
        }

        /// <summary>
        /// Select list of tables with ids and codes
        /// </summary>
        public List<SelectItem> GetTableCodeList(int periodId, int referencePeriodId)
        {
            // The item value is the table Code, whereas TableSelectList uses the document Id.
            return GetTablesForPeriod(periodId, referencePeriodId)
                .Select(p => new SelectItem
                {
                    Value = p.Code,
                    Text = p.Name
                }).ToList();
        }

        public List<CommonSelectItem<string>> TableSelectList(int periodId, int referencePeriodId)
        {
            return GetTablesForPeriod(periodId, referencePeriodId)
                .Select(p => new CommonSelectItem<string>
                {
                    Value = p.Id.ToString(),
                    Text = p.Name
                }).ToList();
        }

        /// <summary>
        /// The reference period selects which table collection is read, and the period id filters
        /// within it; pattern and archived tables are left out.
        /// </summary>
        private List<Table> GetTablesForPeriod(int periodId, int referencePeriodId)
        {
            return GetTableCollection(referencePeriodId).AsQueryable().
                Where(p => p.PeriodId == periodId && p.IsPattern == false && p.Archived == false).ToList();
        }

        public TableViewModel FindScheme(string id, int periodId, int referencePeriodId)
        {
            // The match needs both the document id and the period, so the same id under another
            // period is not found.
            var scheme = GetTableCollection(referencePeriodId).AsQueryable()
                .FirstOrDefault(p => p.Id == ObjectId.Parse(id) && p.PeriodId == periodId);
            var viewModel = _mapper.Map<TableViewModel>(scheme);
            // ReferencePeriodId is copied onto the result because it chooses the collection;
            // WriteDynamicTableExcel later reads it back to count documents.
            if (viewModel != null) viewModel.ReferencePeriodId = referencePeriodId;
            return viewModel;
        }

        #endregion
    }
}
