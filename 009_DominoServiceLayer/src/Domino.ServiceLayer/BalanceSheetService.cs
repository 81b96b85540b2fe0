/*
 * Imports and stores balance sheets for a period and lists, filters and exports their account
 * lines (code, title, debtor, creditor). Sheets come either from an uploaded CSV/Excel file
 * (ReadBalanceData) or from JSON table files picked by the user (ReadSelectedRecords). Both paths
 * produce raw text rows that ProcessBalanceData checks line by line with ValidateLine and totals
 * into a BalanceSheetContent. Create and InsertSelectedBalanceSheet then persist that content as a
 * BalanceSheet with its BalanceData children in one BulkCommit. Every query and write goes through
 * the sets taken from the single unit of work passed to the constructor.
 */
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Patterns;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DomainClasses;
using Domino.FileIO.Excel;
using Domino.FileIO.ReportProfiles.ExcelProfiles;
using Domino.FileIO.Utility;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Data;
using System.Data.Entity.SqlServer;

namespace Domino.ServiceLayer
{
    public class BalanceSheetService : IBalanceSheetService
    {
        #region Constructor
        private readonly IMapper mMapper;
        private readonly IUnitOfWork unitOfWork;
        private readonly IExcelReader excelReader;
        private readonly IDbSet<Period> periods;
        private readonly IDbSet<BalanceSheet> balanceSheets;
        private readonly IDbSet<BalanceData> balanceDatas;
        private readonly IExcelWriter mExcelWriter;

        /// <summary>
        /// The three sets are taken once from the injected unit of work, so every query and every
        /// Add here goes through that one context and is saved only by its Commit or BulkCommit.
        /// </summary>
        public BalanceSheetService(IMapper mapper, IUnitOfWork uow, IExcelWriter excelWriter, IExcelReader excelReader)
        {
            unitOfWork = uow;
            mExcelWriter = excelWriter;
            this.excelReader = excelReader;
            mMapper = mapper;
            balanceSheets = unitOfWork.Set<BalanceSheet>();
            balanceDatas = unitOfWork.Set<BalanceData>();
            periods = unitOfWork.Set<Period>();
        }
        #endregion

        #region Methods

        public bool IsBalanceSheetNameUnique(int periodId, int id, string value)
        {
            // A positive id means an existing sheet is being renamed, so that sheet is left out of
            // the clash check. With id 0 (new sheet) any sheet in the period with the same name
            // makes the name non-unique.
            return id > 0
                ? !balanceSheets.Any(i => i.PeriodId == periodId && i.Name == value && i.Id != id)
                : !balanceSheets.Any(i => i.PeriodId == periodId && i.Name == value);
        }

        public void CopyPeriodBalanceSheets(int sourcePeriodId, int destinationPeriodId, string userId)
        {
            // The copy runs entirely inside the stored procedure; nothing is loaded or tracked in
            // this context, so entities already loaded here do not see the copied rows.
            unitOfWork.CallProcedure(Domino.DataLayer.Constants.SqlStoreProcedures.SpCopyPeriodBalanceSheets, new SpPeriodCopyUserIdInput
            {
                SourcePeriodId = sourcePeriodId,
                DestinationPeriodId = destinationPeriodId,
                UserId = userId
            });
        }

        public ReturnModel<string> GenerateBalanceDataExcelFile(BalanceDataPageModel model, int balanceSheetId, bool isReport)
        {
            List<ReportColumn> reportColumns;
            ReportEntity reportEntity;
            // Null when no sheet has this id; the Excel request is still built, just without a
            // sheet name.
            var sheetName = balanceSheets.FirstOrDefault(i => i.Id == balanceSheetId)?.Name;


            // The report flag only picks which column profile (complete or simple) shapes the
            // output; the rows always come from model.List.
            if (isReport)
            {
                var profile = new BalanceSheetCompleteExcelProfile();
                reportColumns = profile.ReportColumns;
                reportEntity = profile.ReportEntity;
            }
            else
            {
                var profile = new BalanceSheetSimpleExcelProfile();
                reportColumns = profile.ReportColumns;
                reportEntity = profile.ReportEntity;
            }

            var reportRows = model.List.CreateReportRows(reportColumns);

            var excelRequest = new ExcelRequestModel
            {
                ExcelType = reportEntity,
                ReportColumns = reportColumns,
                ReportRows = reportRows,
                SheetName = sheetName
            };
            var result = mExcelWriter.GenerateExcel(excelRequest);
            return result;
        }

        /// <summary>
        /// Filters run in the database, but sorting and paging happen in memory after mapping.
        /// Total is therefore the count of all matches before paging.
        /// </summary>
        public PageModel<BalanceSheetViewModel> FilterBy(BalanceSheetFilterModel model)
        {
            var query = balanceSheets.Where(i => i.PeriodId == model.PeriodId);
            // A BalancesheetType of 0 is treated as "any type" and adds no filter.
            if (model.BalancesheetType != 0)
            {
                query = query.Where(i => i.BalancesheetType == model.BalancesheetType);
            }
            if (model.CurrencyType.HasValue)
            {
                query = query.Where(i => i.CurrencyType == model.CurrencyType.Value);
            }
            if (!string.IsNullOrEmpty(model.SimpleSearchKey))
            {
                query = query.Where(i => i.Name.Contains(model.SimpleSearchKey) || i.Description.Contains(model.SimpleSearchKey));
            }

            var list = mMapper.Map<List<BalanceSheetViewModel>>(query.ToList());
            return new PageModel<BalanceSheetViewModel>
            {
                Total = list.Count,
                List = list.OrderBy(model.SortProperty, (int)model.SortDirection).Paging(model.PageNumber, model.PageSize).ToList()
            };
        }

        /// <summary>
        /// Like FilterBy, this loads and maps every matching line of the sheet before sorting and
        /// paging in memory. The totals come from the stored sheet, not from the filtered lines,
        /// and are null if the sheet id does not exist.
        /// </summary>
        public BalanceDataPageModel DataFilterBy(BalanceDataFilterModel model)
        {
            var balanceSheet = balanceSheets.FirstOrDefault(i => i.Id == model.SheetId);
            var query = ApplyFilter(balanceDatas.Where(b => b.BalanceSheetId == model.SheetId), model.SearchKey, model.BalanceDataFilterType);

            IEnumerable<BalanceDataMappingModel> list = mMapper.Map<List<BalanceDataMappingModel>>(query.ToList());
            // When SortingWithDelay is set the mapped order is kept as is, leaving sorting to
            // whoever consumes the list.
            if (!model.SortingWithDelay)
            {
                list = list.OrderBy(model.SortProperty, (int)model.SortDirection);
            }

            var result = new BalanceDataPageModel
            {
                Total = list.Count(),
                List = (model.ReturnAll ? list : list.Paging(model.PageNumber, model.PageSize)).ToList(),
                TotalCreditor = balanceSheet?.TotalCreditor.ToString(ApplicationData.AmountFormat),
                TotalDebtor = balanceSheet?.TotalDebtor.ToString(ApplicationData.AmountFormat)
            };
            return result;
        }

        /// <summary>
        /// Builds the search filter for balance lines. An empty search key leaves the query
        /// unchanged. A pattern-style key goes through SearchHelper into a SQL PATINDEX match on
        /// Code plus an exclusion list. Any other key is matched on the column chosen by the filter
        /// type.
        /// </summary>
        private IQueryable<BalanceData> ApplyFilter(IQueryable<BalanceData> query, string value, BalanceDataFilterType type)
        {
            if (string.IsNullOrEmpty(value))
            {
                return query;
            }
            if (SearchHelper.IsPatternSearching(value) && SearchHelper.IsLikePattern(SearchHelper.GetPatternSearchKey(value)))
            {
                // Item1 is passed to SQL Server PATINDEX against Code, so it must be in PATINDEX
                // wildcard syntax; Item2 holds codes to leave out. Either part may be empty and is
                // then skipped.
                var likeParts = SearchHelper.GetLikeSearchParts(SearchHelper.GetPatternSearchKey(value));
                var firstSearchKey = likeParts.Item1;
                var firstSearchList = likeParts.Item2;

                if (!string.IsNullOrEmpty(firstSearchKey))
                {
                    query = query.Where(balanceData => SqlFunctions.PatIndex(firstSearchKey, balanceData.Code) > 0);
                }
                if (ListHelper.IsNotNullOrEmpty(firstSearchList))
                {
                    query = query.Where(balanceData => !firstSearchList.Contains(balanceData.Code));
                }
                return query;
            }

            var formattedString = SearchHelper.GetSimpleSearchKey(value);
            switch (type)
            {
                // For the two "remain" types the search key is ignored and the query is returned
                // unfiltered.
                case BalanceDataFilterType.CreditRemain:
                case BalanceDataFilterType.DebitRemain:
                    return query;

                case BalanceDataFilterType.Code:
                    // Code, Name, Credit and Debit searches compare lower-cased text, so matching
                    // does not depend on case.
                    return query.Where(balanceData => balanceData.Code.ToLower().Contains(formattedString.ToLower()));

                case BalanceDataFilterType.Name:
                    return query.Where(balanceData => balanceData.Title.ToLower().Contains(formattedString.ToLower()));

                case BalanceDataFilterType.Credit:
                    return query.Where(balanceData => balanceData.Creditor.ToString().ToLower().Contains(formattedString.ToLower()));

                case BalanceDataFilterType.Debit:
                    return query.Where(balanceData => balanceData.Debtor.ToString().ToLower().Contains(formattedString.ToLower()));

                default:
                    // Any other filter type searches all four columns. Code and Title may contain
                    // the key anywhere, while the amounts must start with it: a key "12" matches a
                    // creditor whose text starts with "12", but not one where "12" appears only
                    // later.
                    return query.Where(balanceData => balanceData.Code.ToLower().Contains(formattedString.ToLower()) || balanceData.Title.ToLower().Contains(formattedString.ToLower()) || balanceData.Creditor.ToString().StartsWith(formattedString) || balanceData.Debtor.ToString().StartsWith(formattedString));
            }
        }

        public BalanceSheetViewModel Get(int id)
        {
            // Returns the mapping of null when the id is not found; the caller must handle
            // whatever the mapper yields for a null source.
            var item = balanceSheets.FirstOrDefault(i => i.Id == id);
            return mMapper.Map<BalanceSheetViewModel>(item);
        }

        public ErrorMessage ValidateBeforeCreateBalanceSheet(BalanceSheetAddModel model)
        {
            return FileUtility.ValidateExcelFile(model, SystemConfigs.ValidBalanceSheetFileSize);
        }

        /// <summary>
        /// Reads and validates the uploaded file first and stops with its error before anything is
        /// added to the context. Only a file with no error leads to a new sheet whose totals and
        /// lines come from the parsed content.
        /// </summary>
        public ResponseModel<BalanceSheetViewModel> Create(BalanceSheetAddModel model, int currentPeriodId)
        {
            //for EXCEL file
            var response = new ResponseModel<BalanceSheetViewModel>();
            var balanceSheetContent = ReadBalanceData(model.FileBytes, model.FileType, model.CurrencyType);
            var validation = balanceSheetContent.ErrorMessage;
            // ReadBalanceData always returns an ErrorMessage object, so an empty Code is what
            // marks success here.
            if (!string.IsNullOrEmpty(validation.Code))
            {
                response.Errors.Add(validation);
                return response;
            }
            model.PeriodId = currentPeriodId;
            model.TotalCreditor = balanceSheetContent.TotalCreditor;
            model.TotalDebtor = balanceSheetContent.TotalDebtor;
            var balanceSheet = mMapper.Map<BalanceSheetAddModel, BalanceSheet>(model);
            // The same timestamp is copied to every line below, so a sheet and its lines share one
            // creation time.
            balanceSheet.TimeCreated = DateTime.Now;

            balanceSheet.BalanceData = balanceSheetContent.BalanceData.Select(balance => new BalanceData
            {
                Code = balance.Code,
                Title = balance.Title,
                Creditor = balance.Creditor,
                Debtor = balance.Debtor,
                TimeCreated = balanceSheet.TimeCreated,

                CreatedByCategoryId = model.CreatedByCategoryId,
                CreatedByUserId = model.CreatedByUserId
            }).ToList();

            balanceSheets.Add(balanceSheet);
            // The sheet and all its lines are saved together in one bulk commit; the mapped model
            // below therefore reflects the saved entity.
            unitOfWork.BulkCommit();

            var item = mMapper.Map<BalanceSheetViewModel>(balanceSheet);

            // Added marks the returned model as newly created for the caller.
            item.Added = true;
            response.Models.Add(item);
            return response;
        }

        public ErrorMessage ValidateBeforeUpdateBalanceSheet(BalanceSheetViewModel model)
        {
            // The file is validated only when the sheet is of Excel type and both a file name and
            // file bytes were sent; in every other case null means there is nothing to check.
            if ((model.BalancesheetType == BalancesheetType.Excel) &&
                !string.IsNullOrWhiteSpace(model.File) &&
                (model.FileBytes != null))
            {
                return FileUtility.ValidateExcelFile(model, SystemConfigs.ValidBalanceSheetFileSize);
            }
            return null;
        }

        /// <summary>
        /// Changes only name, description and type. Totals and balance lines are left as they are;
        /// those are replaced through ResetBalanceDataList.
        /// </summary>
        public ResponseModel<BalanceSheetViewModel> Update(BalanceSheetViewModel model)
        {
            var response = new ResponseModel<BalanceSheetViewModel>();
            var balanceSheet = balanceSheets.Find(model.Id);
            if (balanceSheet == null)
            {
                response.Errors.Add(new ErrorMessage()
                {
                    Code = ErrorCodes.RecordNotFound,
                });
                return response;
            }
            balanceSheet.Name = model.Name;
            balanceSheet.Description = model.Description;
            balanceSheet.BalancesheetType = model.BalancesheetType;
            unitOfWork.Commit();
            response.Models.Add(mMapper.Map<BalanceSheetViewModel>(balanceSheet));
            return response;
        }

        public ErrorMessage CheckPeriodForBalancesheet(int periodId)
        {
            // Checks run in a fixed order, closed, then disabled, then archived, and only the
            // first matching reason is returned. Null means the period accepts balance sheet data.
            var period = periods.FirstOrDefault(i => i.Id == periodId);
            if (period.Closed)
            {
                return new ErrorMessage() { Code = ErrorCodes.UnableToSetBalanceSheetDataInClosedPeriod };
            }

            if (period.StateType == StateType.Disable)
            {
                return new ErrorMessage() { Code = ErrorCodes.UnableToSetBalanceSheetDataInDisabledPeriod };

            }
            if (period.Archived)
            {
                return new ErrorMessage() { Code = ErrorCodes.UnableToSetBalanceSheetDataInArchivedPeriod };
            }
            return null;
        }

        /// <summary>
        /// Every code already stored for the sheet must still appear in the new list, while extra
        /// new codes are allowed. Example: stored {A, B} and new {A, C} gives Except = {B}, so the
        /// error names B. Only the first missing code is reported.
        /// </summary>
        public ErrorMessage CheckCodesCompatibility(List<BalanceDataViewModel> newBalanceData, int balanceSheetId)
        {
            var str1 = newBalanceData.Select(n => n.Code).ToList();
            var str2 = balanceDatas
                .Where(b => b.BalanceSheetId == balanceSheetId)
                .ToList()
                .Select(b => b.Code)
                .ToList();
            var difCode = str2.Except(str1).FirstOrDefault();
            return !string.IsNullOrEmpty(difCode)
                ? new ErrorMessage
                {
                    Code = ErrorCodes.MissingBalanceCode,
                    KeyValues = { new KeyValuePair { Key = GeneralKeys.Code, Value = difCode } }
                }
                : null;
        }

        /// <summary>
        /// Applies edited data to an existing sheet by matching lines on Code. Matched lines get
        /// the new debtor and creditor, while their titles stay unchanged. Unmatched items become
        /// new lines that carry over the sheet's creator fields. Stored lines absent from the model
        /// are kept. Nothing is committed here; changes are only marked or added to the unit of
        /// work.
        /// </summary>
        public void ResetBalanceDataList(BalanceSheetContent model)
        {
            var balanceSheet = balanceSheets.FirstOrDefault(i => i.Id == model.Id);
            var balanceDataLists = balanceDatas.Where(t => t.BalanceSheetId == model.Id).ToList();
            balanceSheet.TotalCreditor = model.TotalCreditor;
            balanceSheet.TotalDebtor = model.TotalDebtor;
            unitOfWork.MarkAsChanged(balanceSheet);

            var addedTransactions = new List<BalanceData>();

            // The model's lines are matched one by one against the list loaded once above, not
            // re-queried per item.
            model.BalanceData.ForEach(item =>
            {
                var basModel = balanceDataLists.FirstOrDefault(i => (i.Code == item.Code));
                if (basModel != null)
                {
                    basModel.Creditor = item.Creditor;
                    basModel.Debtor = item.Debtor;
                    unitOfWork.MarkAsChanged(basModel);
                }
                else
                {
                    var newBasModel = mMapper.Map<BalanceData>(item);
                    newBasModel.BalanceSheetId = balanceSheet.Id;
                    newBasModel.CreatedByCategoryId = balanceSheet.CreatedByCategoryId;
                    newBasModel.CreatedByUserId = balanceSheet.CreatedByUserId;
                    addedTransactions.Add(newBasModel);
                }
            });
            // New lines get their creation date set only when there are any, then they are added
            // as one range.
            if (ListHelper.IsNotNullOrEmpty(addedTransactions))
            {
                addedTransactions.SetCreatedDate();
                unitOfWork.AddThisRange(addedTransactions);

            }
        }

        public void Delete(int id)
        {
            // Deletes straight from a query without loading the entity, so tracked copies in this
            // context are not updated.
            unitOfWork.DeleteFromQuery<BalanceSheet>(i => i.Id == id);
        }

        public CommonResponse InsertSelectedBalanceSheet(BalanceSheetInsertModel model)
        {
            var response = new CommonResponse();

            // Passing id 0 checks the name against every sheet in the period, as for a new sheet.
            if (!IsBalanceSheetNameUnique(model.PeriodId, 0, model.Name))
            {
                response.Errors.Add(new ErrorMessage { Code = ErrorCodes.RepeatedBalanceSheetTitle });
                return response;
            }
            var balanceSheetContent = ReadSelectedRecords(model.Files, model.CurrencyType);
            if (!string.IsNullOrEmpty(balanceSheetContent.ErrorMessage?.Code))
            {
                response.Errors.Add(balanceSheetContent.ErrorMessage);
                return response;
            }

            var balanceSheet = mMapper.Map<BalanceSheet>(model);

            balanceSheet.TotalCreditor = balanceSheetContent.TotalCreditor;
            balanceSheet.TotalDebtor = balanceSheetContent.TotalDebtor;

            balanceSheet.TimeCreated = DateTime.Now;
            // Sheets built from selected table records are always stored with the Table type,
            // whatever the model says.
            balanceSheet.BalancesheetType = BalancesheetType.Table;
            balanceSheet.BalanceData = balanceSheetContent.BalanceData.Select(balance => new BalanceData
            {
                Code = balance.Code,
                Title = balance.Title,
                Creditor = balance.Creditor,
                Debtor = balance.Debtor,
                TimeCreated = balanceSheet.TimeCreated,

                CreatedByCategoryId = model.CreatedByCategoryId,
                CreatedByUserId = model.CreatedByUserId
            }).ToList();

            balanceSheets.Add(balanceSheet);
            unitOfWork.BulkCommit();

            return response;
        }

        /// <summary>
        /// Reads each JSON table file in turn and merges all their records into one list before
        /// ProcessBalanceData validates and totals them. Columns are always read by position: code,
        /// title, debtor, creditor.
        /// </summary>
        public BalanceSheetContent ReadSelectedRecords(List<string> files, CurrencyType currencyType)
        {
            var response = new BalanceSheetContent();
            var balanceDataTemp = new List<BalanceDataTemp>();
            int i = 0;
            foreach (var file in files)
            {
                var filePath = GetBalanceSheetTablePath(file);
                DynamicTableModuleOutput balance = JsonConvert.DeserializeObject<DynamicTableModuleOutput>(File.ReadAllText(filePath));
                // The column check runs only while i is still 0, that is before any record has
                // been read. Usually only the first file's columns are validated, but a first file
                // with no records leaves the check for the next one.
                if (i == 0)
                {
                    var errorMessage = ValidationAtSelecting(balance.Cols);
                    if (errorMessage != null)
                    {
                        response.ErrorMessage = errorMessage;
                        return response;
                    }
                }
                balanceDataTemp.AddRange(balance.Records.Select(r => new BalanceDataTemp
                {//dataColum in order to edit by user are fixed!   
                    Code = r[0].ToString().ClearInput(),
                    Title = r[1].ToString().ClearInput(),
                    Debtor = !string.IsNullOrEmpty(r[2].ToString()) ? r[2].ToString() : "0",
                    Creditor = !string.IsNullOrEmpty(r[3].ToString()) ? r[3].ToString() : "0",
                    Line = ++i,
                }));
            }
            return ProcessBalanceData(balanceDataTemp, currencyType);
        }

        /// <summary>
        /// Resolves a site-relative file path and accepts it only if the full path lies under the
        /// configured external module folder.
        /// </summary>
        private static string GetBalanceSheetTablePath(string file)
        {
            var baseFolder = Path.GetFullPath(HostingEnvironment.MapPath(SettingsGenerator.ExternalModuleFolder));
            // The trailing separator makes the prefix test match whole folder names, so a sibling
            // folder whose name merely starts with the base folder's name fails the check.
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFolder += Path.DirectorySeparatorChar;
            }
            var filePath = Path.GetFullPath(HostingEnvironment.MapPath($"~{file}"));
            // The comparison ignores case. A path outside the folder throws instead of returning
            // an error, so callers see an exception.
            if (!filePath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The file is not located in the balance sheet tables folder.", nameof(file));
            }
            return filePath;
        }

        /// <summary>
        /// Column names are lower-cased before comparison and only the first four positions are
        /// checked, so extra columns after creditor are allowed. The checks run in order, so only
        /// the first misplaced column is reported.
        /// </summary>
        private ErrorMessage ValidationAtSelecting(List<string> cols)
        {
            //dataColum in order to edit by user are fixed! -> no need to handle column seqences
            if (cols.Count < 4)
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.SqlSelectedColumnsNotComplete
                };
            }
            if (cols[0].ToLower() != "code")
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.SqlSelectedCodeColumnNotAtFirst
                };
            }
            if (cols[1].ToLower() != "title")
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.SqlSelectedTitleColumnNotAtSecond
                };
            }
            if (cols[2].ToLower() != "debtor")
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.SqlSelectedDebtorColumnNotAtThird
                };
            }
            if (cols[3].ToLower() != "creditor")
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.SqlSelectedCreditorColumnNotAtForth
                };
            }
            return null;
        }

        public List<FiscalSelectItem> GetSelectList(int periodId, BalancesheetType? balancesheetType = null)
        {
            var queries = balanceSheets.Where(sheet => sheet.PeriodId == periodId);
            if (balancesheetType != null)
            {
                queries = queries.Where(sheet => sheet.BalancesheetType == balancesheetType);

            }
            // The anonymous projection keeps the query to three columns; the FiscalSelectItem
            // objects are built in memory after ToList.
            return queries.Select(i => new
            {
                i.Name,
                i.Id,
                i.CurrencyType,
            }
            ).ToList().Select(i => new FiscalSelectItem
            {
                Text = i.Name,
                Value = i.Id,
                CurrencyType = i.CurrencyType
            }).ToList();
        }

        /// <summary>
        /// Turns uploaded file bytes into validated balance content. The content check via
        /// CheckFileExtensions runs first, then the reader chosen by file type, then
        /// ProcessBalanceData. Every return path sets ErrorMessage, which callers rely on.
        /// </summary>
        public BalanceSheetContent ReadBalanceData(byte[] balanceSheetFile, FileType fileType, CurrencyType currencyType)
        {
            var fileContent = CheckFileExtensions.IsExcel(balanceSheetFile, fileType);
            if (string.IsNullOrWhiteSpace(fileContent))
            {
                var errorMessage = new ErrorMessage { Code = ErrorCodes.UnacceptableFileContent };
                return new BalanceSheetContent { ErrorMessage = errorMessage };
            }
            // Starts as (null, null), so a file type other than Csv, Xls or Xlsx reads no rows.
            // ProcessBalanceData then reports FileReadingHasProblem.
            Tuple<List<BalanceDataTemp>, ErrorMessage> data = new Tuple<List<BalanceDataTemp>, ErrorMessage>(null, null);
            var uploadedStream = FileUtility.ReadFileStream(balanceSheetFile);
            switch (fileType)
            {
                case FileType.Csv:
                    data = CsvReader.ImportBalanceSheetFromCsv(uploadedStream);
                    break;
                case FileType.Xls: // Excel
                case FileType.Xlsx: // Excel 2007 or higher
                    data = excelReader.ImportBalanceSheetFromExcel(uploadedStream, fileType);
                    break;
            }

            // A reader error is returned alone, with no lines or totals.
            if (data.Item2 != null) // if exist any errorMessage!=null in reading-> return BalanceSheetContent with one record
            {
                return new BalanceSheetContent { ErrorMessage = data.Item2 };
            }

            return ProcessBalanceData(data.Item1, currencyType);
        }

        /// <summary>
        /// Validates each row and returns at the first bad row or repeated code, with that row's
        /// line number in KeyValues. Once all rows pass, the totals are summed and, for Rial only,
        /// must balance. An empty or null input gives FileReadingHasProblem.
        /// </summary>
        private BalanceSheetContent ProcessBalanceData(List<BalanceDataTemp> balanceDataTemp, CurrencyType currencyType)
        {
            var response = new BalanceSheetContent();
            var validation = new ErrorMessage();
            decimal totalCreditor = 0;
            decimal totalDebtor = 0;

            var list = new List<BalanceDataViewModel>();
            if (balanceDataTemp != null && balanceDataTemp.Count > 0)
            {
                foreach (var item in balanceDataTemp)
                {
                    var error = ValidateLine(item, currencyType, out BalanceDataViewModel balanceData);
                    if (error == null)
                    {
                        if (list.Count > 0)
                        {
                            // Codes must be unique within the file; the first repeat stops
                            // processing and reports the repeating row's line.
                            if (list.Select(i => i.Code).Contains(balanceData.Code))
                            {
                                validation.Code = ErrorCodes.FileHasRepeatedCode;
                                validation.KeyValues.Add(new KeyValuePair
                                {
                                    Key = Constant.LineErrorField,
                                    Value = item.Line.ToString()
                                });
                            }
                            else
                            {
                                list.Add(balanceData);

                            }
                        }
                        else
                        {
                            list.Add(balanceData);
                        }
                    }
                    else
                    {
                        validation.Code = error.Code;
                        validation.KeyValues.Add(new KeyValuePair
                        {
                            Key = Constant.LineErrorField,
                            Value = item.Line.ToString()
                        });
                    }
                    if (!string.IsNullOrEmpty(validation.Code))
                    {
                        response.ErrorMessage = validation;
                        return response;
                    }
                }
                // Rial amounts are summed as they are. Other currencies round each amount to two
                // places before summing: 1.005 + 2.004 gives 1.00 + 2.00 = 3.00.
                totalCreditor = currencyType == CurrencyType.Rial
              ? list.Sum(i => i.Creditor) : list.Sum(i => decimal.Round(i.Creditor, 2));

                totalDebtor = currencyType == CurrencyType.Rial
                    ? list.Sum(i => i.Debtor) : list.Sum(i => decimal.Round(i.Debtor, 2));

                // Only Rial sheets must balance. Example: creditor total 100 and debtor total 60
                // give a difference of 40, which is positive, so the BedKar name is reported; a
                // negative difference reports BesKar.
                if (currencyType == CurrencyType.Rial && totalCreditor != totalDebtor)
                {
                    validation.Code = ErrorCodes.FileTotalsAreNotEqual;
                    var difference = totalCreditor - totalDebtor;
                    validation.KeyValues.Add(new KeyValuePair
                    {
                        Key = Constant.DiffTransaction,
                        Value = difference.ToString(ApplicationData.AmountFormat)
                    });
                    var balanceType = difference > 0
                        ? AccountType.BedKar.GetResourceField().FaName
                        : AccountType.BesKar.GetResourceField().FaName;
                    validation.KeyValues.Add(new KeyValuePair
                    {
                        Key = Constant.AccountType,
                        Value = balanceType
                    });
                    // On a totals mismatch the totals are still returned next to the error so the
                    // caller can show them; the lines are not.
                    response.TotalCreditor = totalCreditor;
                    response.TotalDebtor = totalDebtor;
                }
            }
            else
            {
                validation.Code = ErrorCodes.FileReadingHasProblem;
            }
            response.ErrorMessage = validation;
            // Lines and totals are filled only when no error code was set, so a failing result
            // never carries lines.
            if (string.IsNullOrEmpty(response.ErrorMessage.Code))
            {
                response.TotalCreditor = totalCreditor;
                response.TotalDebtor = totalDebtor;
                response.BalanceData = list;
            }
            return response;
        }

        /// <summary>
        /// Checks one raw row in a fixed order: code and title present, code ASCII letters and
        /// digits only, both amounts present, and both amounts matching the numeric pattern. Only
        /// the first failure is returned. balanceData is filled only when every check passes.
        /// </summary>
        private ErrorMessage ValidateLine(BalanceDataTemp item, CurrencyType currencyType, out BalanceDataViewModel balanceData)
        {
            balanceData = new BalanceDataViewModel();
            // Rial amounts are checked with the unsigned integer pattern, other currencies with
            // the general unsigned number pattern.
            var numbericValidator = currencyType == CurrencyType.Rial ? GeneralPatterns.UnsignedIntNumberPattern : GeneralPatterns.UnsignedNumberPattern;
            var regex = new Regex(@"^[a-zA-Z0-9]+$");
            if (string.IsNullOrWhiteSpace(item.Code) || string.IsNullOrWhiteSpace(item.Title))
                return new ErrorMessage { Code = ErrorCodes.FileHasNullCodeOrTitle };

            if (!regex.IsMatch(item.Code))
                return new ErrorMessage { Code = ErrorCodes.FileHasNonAlphanumericCharacter };

            if (string.IsNullOrWhiteSpace(item.Creditor) || string.IsNullOrWhiteSpace(item.Debtor))
                return new ErrorMessage { Code = ErrorCodes.FileHasNullDebtorOrCreditor };

            // Commas are removed only for the pattern test; the parse below uses the original
            // strings.
            if (!RegexHandler.IsMatch(item.Creditor.Replace(",", string.Empty), numbericValidator) ||
                !RegexHandler.IsMatch(item.Debtor.Replace(",", string.Empty), numbericValidator))
                return new ErrorMessage { Code = ErrorCodes.FileCreditorOrDebtorHasAlphabet };

            balanceData.Code = item.Code;
            balanceData.Title = item.Title;
            balanceData.Debtor = decimal.Parse(item.Debtor);
            balanceData.Creditor = decimal.Parse(item.Creditor);
            return null;
        }

        #endregion
    }
}
