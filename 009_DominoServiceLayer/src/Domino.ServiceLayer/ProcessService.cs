/*
 * Tracks long-running background jobs as ProcessingItem documents in a MongoDB collection, tagged
 * with the application server address read from the AppServerIP setting. RegisterProcess creates a
 * job as Queued, with its input serialized to JSON and an empty output of the shape its type
 * expects. InitializeProcess moves it to InProgress. SetPercent, IncreasePercent and UpdateProcess
 * then advance it, until a closing SaveData stores a final status and marks it Closed.
 * GetProcesses reads a user's jobs back, deserializes their stored JSON into typed view models per
 * ProcessType, and purges finished statement jobs; the Example_ methods return fixed sample models
 * without touching storage.
 */
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.Utility.Extensions;
using Newtonsoft.Json;
using System.Web.Configuration;

namespace Domino.ServiceLayer
{
    public class ProcessService : IProcessService
    {
        private readonly IMapper _mapper;
        private readonly MongoClient _client;
        private readonly IMongoDatabase _database;
        private readonly IMongoCollection<ProcessingItem> _collection;
        /// <summary>
        /// Server address stamped on every registered job; list and bulk-delete queries filter on
        /// it, except DeleteByType, while the id-based calls do not.
        /// </summary>
        private readonly string _appServerIp;

        /// <summary>
        /// Client, database and collection are built once per service instance; the connection
        /// string and database name come from DataBaseInfo, and the collection name is fixed.
        /// </summary>
        public ProcessService(IMapper mapper)
        {
            _mapper = mapper;
            _client = new MongoClient(DataBaseInfo.GetProcessConnectionString());
            _database = _client.GetDatabase(DataBaseInfo.GetProcessDataBaseName());
            _collection = _database.GetCollection<ProcessingItem>("ProcessingItem");
            _appServerIp = WebConfigurationManager.AppSettings["AppServerIP"];
        }

        /// <summary>
        /// Removes every job registered by this server, whatever its user, company, type or status,
        /// including ones still running.
        /// </summary>
        public void DeleteLocalProcesses()
        {
            var filter = Builders<ProcessingItem>.Filter.Eq(x => x.AppServer, _appServerIp);
            _collection.DeleteMany(filter);
        }


        #region Examples

        /// <summary>
        /// Each Example_ method returns a hard-coded ProcessingItemModel showing one state a caller
        /// can receive; none reads or writes the collection.
        /// </summary>
        public ProcessingItemModel Example_RunningConnection()
        {
            return new ProcessingItemModel
            {
                Id = "0123456789ABCD",
                Percent = 2,
                ProcessType = ProcessType.Connection,
                ProcessStatus = ProcessStatus.InProgress,
                Title = "فرخ یزدانی",
                Output = new ConnectionResponseModel()
            };
        }

        public ProcessingItemModel Example_DoneWithRegularError()
        {
            var outputModel = new ConnectionResponseModel();
            outputModel.Errors.Add(new ErrorMessage
            {
                Code = ErrorCodes.FileReadingHasProblem
            });

            // Errors is assigned the same list instance as outputModel.Errors, so both properties
            // expose one shared list.
            return new ProcessingItemModel
            {
                Id = "0123456789ABCD",
                Percent = 100,
                ProcessType = ProcessType.Connection,
                ProcessStatus = ProcessStatus.DoneWithError,
                Title = "فرخ یزدانی",
                Output = outputModel,
                Errors = outputModel.Errors
            };
        }

        public ProcessingItemModel Example_DoneWithDescriptiveError()
        {
            // The nested Errors = { ... } form calls Add on the list the model already holds, so
            // it relies on ProcessingItemModel creating Errors itself.
            return new ProcessingItemModel
            {
                Id = "0123456789ABCD",
                Percent = 100,
                ProcessType = ProcessType.Connection,
                ProcessStatus = ProcessStatus.DoneWithError,
                Title = "فرخ یزدانی",
                Errors =
                {
                    new ErrorMessage
                    {
                        // Unlike the previous example, this error carries a Description and
                        // SelfDescriptive instead of a Code.
                        SelfDescriptive = true,
                        Description = "فایل مورد نظر به صورت صحیح بارگزاری نگردیده"
                    }
                }
            };
        }

        public ProcessingItemModel Example_DoneSuccessfullyAndFinishedWithoutOutputFile()
        {
            return new ProcessingItemModel
            {
                Id = "0123456789ABCD",
                Percent = 100,
                ProcessType = ProcessType.Connection,
                ProcessStatus = ProcessStatus.DoneSuccess,
                Title = "فرخ یزدانی",
                Output = new ConnectionResponseModel()
            };
        }

        public ProcessingItemModel Example_DoneSuccessfullyAndFinishedWithOutputFile()
        {
            return new ProcessingItemModel
            {
                Id = "0123456789ABCD",
                Percent = 100,
                ProcessType = ProcessType.Connection,
                ProcessStatus = ProcessStatus.DoneSuccess,
                Title = "فرخ یزدانی",
                OutputFiles =
                {
                    new FileProperty
                    {
                        FileName = "validated.xlsx",
                        Address = "/Repository/Temp/validated.xlsx",
                        FileType = FileType.Excel
                    }
                }
            };
        }

        /// <summary>
        /// Shows a successful job returning warnings alongside two output files.
        /// </summary>
        public ProcessingItemModel Example_DoneSuccessfullyAndFinishedWithOutputFileAndWarning()
        {
            return new ProcessingItemModel
            {
                Id = "0123456789ABCD",
                Percent = 100,
                ProcessType = ProcessType.Connection,
                ProcessStatus = ProcessStatus.DoneSuccess,
                Title = "فرخ یزدانی",
                Warnings =
                {
                    new ErrorMessage
                    {
                        SelfDescriptive = true,
                        Description = "تعداد شماره حساب های تحلیلی دریافتی حدود ۴۰ درصد کمتر از معمول است"
                    }
                },
                OutputFiles =
                {
                    new FileProperty
                    {
                        FileName = "validated.xlsx",
                        Address = "/Repository/Temp/validated.xlsx",
                        FileType = FileType.Excel
                    },
                    new FileProperty
                    {
                        FileName = "general_ledger.xlsx",
                        Address = "/Repository/Temp/validated.xlsx",
                        FileType = FileType.Excel
                    }
                }
            };
        }

        public ProcessingItemModel Example_PdfDoneSuccessfullyAndFinishedWithOutputFile()
        {
            return new ProcessingItemModel
            {
                Id = "0123456789ABCD",
                Percent = 100,
                ProcessType = ProcessType.CreatePdf,
                ProcessStatus = ProcessStatus.DoneSuccess,
                Title = "گزارش همگنی مدارک",
                OutputFiles =
                {
                    new FileProperty
                    {
                        FileName = "Document.zip",
                        Address = "/Repository/Temp/Pdf/Document.zip",
                        FileType = FileType.Zip
                    }
                }
            };
        }

        #endregion

        /// <summary>
        /// Returns this user's jobs for one company on this server, each mapped to a view model
        /// with its input and output restored from JSON. Finished GetStatement jobs are deleted
        /// after being read.
        /// </summary>
        public List<ProcessingItemModel> GetProcesses(string userId, int companyId)
        {
            var filter = Builders<ProcessingItem>.Filter.Eq(x => x.UserId, userId) &
                         Builders<ProcessingItem>.Filter.Eq(x => x.CompanyId, companyId) &
                         Builders<ProcessingItem>.Filter.Eq(x => x.AppServer, _appServerIp);
            var processList = _collection.Find(filter).ToList();

            var list = new List<ProcessingItemModel>();
            foreach (var processingItem in processList)
            {
                var model = _mapper.Map<ProcessingItemModel>(processingItem);

                #region Input

                // Only GetStatement jobs get their input restored, as the NodeDeleteModel they
                // were registered with; other types keep whatever the mapper set.
                if (model.ProcessType == ProcessType.GetStatement)
                {
                    model.Input = JsonConvert.DeserializeObject<NodeDeleteModel>(processingItem.InputData);
                }
                
                #endregion

                // Without stored output, the model keeps its mapped values and no errors, warnings
                // or output are filled in.
                if (!String.IsNullOrEmpty(processingItem.OutputData))
                {
                    // OutputData is the ProcessOutputModel written by RegisterProcess or SaveData.
                    // Its Output is turned back into text with ToString and deserialized a second
                    // time into the concrete type that the ProcessType selects.
                    var outputModel = JsonConvert.DeserializeObject<ProcessOutputModel>(processingItem.OutputData);

                    model.Errors = outputModel.Errors;
                    model.Warnings = outputModel.Warnings;

                    if (outputModel.Output != null)
                    {
                        switch (processingItem.ProcessType)
                        {
                            case ProcessType.Document:
                                
                                model.Output = JsonConvert.DeserializeObject<List<DynamicDocumentCalculationState>>(outputModel.Output.ToString());
                                
                                break;
                            case ProcessType.CreatePdf:
                                
                                // A CreatePdf output whose text begins with the name DoneSuccess
                                // causes the record to be deleted. The continue skips list.Add, so
                                // that job is missing from this result and from later ones.
                                if (outputModel.Output.ToString().StartsWith(nameof(ProcessStatus.DoneSuccess)))
                                {
                                    Delete(model.Id);
                                    continue;
                                }




                                // ListFromJson parses the output text into file entries.
                                var list2 = outputModel.Output.ToString().ListFromJson<FileProperty>();

                                if (list2 != null)
                                {
                                    model.OutputFiles.AddRange(list2);
                                }

                                // OutputFiles ends up holding only the entries of list2 with a
                                // non-blank Address; this replaces the list, so files added before
                                // it are dropped.
                                model.OutputFiles = list2.Where(a => !string.IsNullOrWhiteSpace(a.Address)).ToList();

                                break;
                            case ProcessType.GetStatement:

                                if (outputModel.Output == null)
                                    break;

                                model.Output = JsonConvert.DeserializeObject<List<ReportGroup>>(outputModel.Output.ToString());

                                break;
                            case ProcessType.Consolidation:

                                model.Output = JsonConvert.DeserializeObject<List<ConsolidationProcessStep>>(outputModel.Output.ToString());


                                break;
                            case ProcessType.Connection:
                                var model2 = JsonConvert.DeserializeObject<ConnectionResponseModel>(outputModel.Output.ToString());
                                // Only files whose names end in .xlsx are appended from the
                                // connection response.
                                model.OutputFiles.AddRange(model2.OutputFiles.Where(f=>f.FileName.EndsWith(".xlsx")));
                                break;
                        }
                    }
                    

                }

                list.Add(model);
            }


            
            // Runs after the jobs are already loaded, so a finished statement job appears in this
            // result once and is gone from the next call.
            DeleteDoneProcesses(companyId, userId, ProcessType.GetStatement);

            return list;
        }

        /// <summary>
        /// Clears all GetStatement jobs for this company and user on this server, in every status,
        /// so queued or running ones are removed too.
        /// </summary>
        public void DeletePreviousNodeReportProcesses(int companyId, string userId)
        {
            var filter = Builders<ProcessingItem>.Filter.Eq(x => x.CompanyId, companyId) &
                         Builders<ProcessingItem>.Filter.Eq(x => x.UserId, userId) &
                         Builders<ProcessingItem>.Filter.Eq(x => x.ProcessType, ProcessType.GetStatement) &
                         Builders<ProcessingItem>.Filter.Eq(x => x.AppServer, _appServerIp);
            _collection.DeleteMany(filter);
        }

        /// <summary>
        /// Consolidation jobs are matched by period rather than company, and only those in a
        /// terminal status are removed.
        /// </summary>
        public void DeletePreviousConsolidationProcesses(int periodId, string userId)
        {
            var doneStatusList = new List<ProcessStatus>
            {
                ProcessStatus.DoneSuccess,
                ProcessStatus.DoneWithError,
                ProcessStatus.Aborted
            };

            var filter = Builders<ProcessingItem>.Filter.Eq(x => x.PeriodId, periodId) &
                         Builders<ProcessingItem>.Filter.Eq(x => x.UserId, userId) &
                         Builders<ProcessingItem>.Filter.Eq(x => x.ProcessType, ProcessType.Consolidation) &
                         Builders<ProcessingItem>.Filter.In(x => x.ProcessStatus, doneStatusList) &
                         Builders<ProcessingItem>.Filter.Eq(x => x.AppServer, _appServerIp);
            _collection.DeleteMany(filter);
        }

        /// <summary>
        /// Removes jobs of one type that reached DoneSuccess, DoneWithError or Aborted; Queued,
        /// InProgress and Reverting jobs stay.
        /// </summary>
        public void DeleteDoneProcesses(int companyId, string userId, ProcessType processType)
        {
            var doneStatusList = new List<ProcessStatus>
            {
                ProcessStatus.DoneSuccess,
                ProcessStatus.DoneWithError,
                ProcessStatus.Aborted
            };

            var filter = Builders<ProcessingItem>.Filter.Eq(x => x.CompanyId, companyId) &
                         Builders<ProcessingItem>.Filter.Eq(x => x.UserId, userId) &
                         Builders<ProcessingItem>.Filter.Eq(x => x.ProcessType, processType) &
                         Builders<ProcessingItem>.Filter.In(x => x.ProcessStatus, doneStatusList) &
                         Builders<ProcessingItem>.Filter.Eq(x => x.AppServer, _appServerIp);
            _collection.DeleteMany(filter);
        }

        /// <summary>
        /// ObjectId.Parse throws if id is not a valid ObjectId string; the filter has no AppServer
        /// condition.
        /// </summary>
        public void Delete(string id)
        {
            var filter = Builders<ProcessingItem>.Filter.Eq(x => x.Id, ObjectId.Parse(id));
            _collection.DeleteOne(filter);
        }

        /// <summary>
        /// Matches on type alone, so jobs from every app server are removed.
        /// </summary>
        public void DeleteByType(ProcessType type)
        {
            var filter = Builders<ProcessingItem>.Filter.Eq(x => x.ProcessType, type);
            _collection.DeleteMany(filter);
        }

        /// <summary>
        /// Does nothing for an unknown id or a job already Closed; otherwise the process type
        /// chooses between reverting and aborting.
        /// </summary>
        public void Cancel(string id)
        {
            var filter = Builders<ProcessingItem>.Filter.Eq(x => x.Id, ObjectId.Parse(id));
            var process = GetProcess(id);
            if (process == null || process.Closed)
                return;
            switch (process.ProcessType)
            {
                // These types are not closed here. They switch to Reverting, and later progress
                // writes through the two-argument SaveData count their percent down.
                case ProcessType.CreatePdf:
                case ProcessType.Document:
                case ProcessType.Consolidation:
                    var update3 = Builders<ProcessingItem>.Update.Set(x => x.LastUpdateTime, DateTime.Now.ToUniversalTime())
                        .Set(x => x.ProcessStatus, ProcessStatus.Reverting);
                    _collection.UpdateOne(filter, update3);
                    break;
                // These types are closed at once as Aborted at 100%, with an empty output that
                // replaces whatever output was stored.
                case ProcessType.GetStatement:
                case ProcessType.Connection:

                    SaveData(id, new ProcessOutputModel(), ProcessStatus.Aborted, 100);

                    break;
            }
            
        }

        /// <summary>
        /// Sets the step that the two-argument SaveData adds or subtracts. It applies in any status
        /// and leaves LastUpdateTime unchanged.
        /// </summary>
        public void SetIncrementValue(string id, int incrementValue)
        {
            var filter = Builders<ProcessingItem>.Filter.Eq(x => x.Id, ObjectId.Parse(id));

            var process = GetProcess(id);
            if (process == null)
                return;

            var update = Builders<ProcessingItem>.Update
                .Set(x => x.IncrementValue, incrementValue);
            _collection.UpdateOne(filter, update);
        }

        /// <summary>
        /// Only takes effect while the job is InProgress; the value is stored as given, without
        /// clamping.
        /// </summary>
        public void SetPercent(string id, int percent)
        {
            var filter = Builders<ProcessingItem>.Filter.Eq(x => x.Id, ObjectId.Parse(id));

            var process = GetProcess(id);
            if (process == null || process.ProcessStatus != ProcessStatus.InProgress)
                return;

            var update = Builders<ProcessingItem>.Update
                .Set(x => x.LastUpdateTime, DateTime.Now.ToUniversalTime())
                .Set(x => x.Percent, percent);
            _collection.UpdateOne(filter, update);
        }

        /// <summary>
        /// Adds to the stored percent only while the job is InProgress.
        /// </summary>
        public void IncreasePercent(string id, int incrementValue)
        {
            var filter = Builders<ProcessingItem>.Filter.Eq(x => x.Id, ObjectId.Parse(id));

            var process = GetProcess(id);
            if (process == null || process.ProcessStatus != ProcessStatus.InProgress)
                return;

            var update = Builders<ProcessingItem>.Update
                .Set(x => x.LastUpdateTime, DateTime.Now.ToUniversalTime());
            var percent = process.Percent + incrementValue;
            // Progress is capped at 99 so that only a closing write reaches 100; for example, 95
            // plus 10 gives 105, which is stored as 99.
            update = update.Set(x => x.Percent, percent < 100 ? percent : 99);
            _collection.UpdateOne(filter, update);
        }

        /// <summary>
        /// Inserts a new Queued job at 0% and returns its generated id as a string, which is the
        /// key for every other per-job call.
        /// </summary>
        public string RegisterProcess(ProcessType processType, object inputData, string userId, int companyId, int periodId)
        {
            // Output is seeded with an empty value of the type GetProcesses later deserializes for
            // this ProcessType; types not listed keep the model's default Output.
            var processModel = new ProcessOutputModel();

            switch (processType)
            {
                case ProcessType.Document:
                    processModel.Output = new List<DynamicDocumentCalculationState>();
                    break;
                case ProcessType.CreatePdf:
                    processModel.Output = string.Empty;
                    break;
                case ProcessType.GetStatement:
                    processModel.Output = new List<ReportGroup>();
                    break;
                case ProcessType.Consolidation:
                    processModel.Output = new List<ConsolidationProcessStep>();
                    break;
                case ProcessType.Connection:
                    processModel.Output = new ConnectionResponseModel();
                    break;
            }

            // Both timestamps are stored in UTC, as are all later LastUpdateTime writes.
            var process = new DomainClasses.ProcessingItem
            {
                UserId = userId,
                CompanyId = companyId,
                PeriodId = periodId,
                ProcessType = processType,
                ProcessStatus = ProcessStatus.Queued,
                InputData = JsonConvert.SerializeObject(inputData),
                LastUpdateTime = DateTime.Now.ToUniversalTime(),
                TimeCreated = DateTime.Now.ToUniversalTime(),
                Percent = 0,
                Title = GetTitle(processType,inputData),
                AppServer = _appServerIp,
                OutputData = JsonConvert.SerializeObject(processModel)
            };

            // The MongoDB driver fills in the ObjectId Id during insert, so process.Id is valid
            // once this call returns.
            _collection.InsertOne(process);

            // Returned in the hex form that ObjectId.Parse accepts in the other methods.
            return process.Id.ToString();
        }

        /// <summary>
        /// Builds a display title from a ProcessLabels prefix and fields of the input. A process
        /// type not listed here gets an empty string.
        /// </summary>
        private string GetTitle(ProcessType processType, object inputData)
        {
            var result = string.Empty;

            switch (processType)
            {
                case ProcessType.Document:
                    // Serializing inputData and deserializing it again gives a typed copy,
                    // whatever runtime type the caller passed, as long as its JSON fields match.
                    var model = JsonConvert.DeserializeObject<DocumentCalculateModel>(JsonConvert.SerializeObject(inputData));
                    var firstDocument = CollectionHelpers.GetFirstItem(model.Documents);
                    result = $"{ProcessLabels.Document} {firstDocument?.Code}";
                    // With more than one document, the last document's code is added after the
                    // first, giving a range; a single document shows only its own code.
                    if (model.Documents.Count > 1)
                    {
                        var lastDocument = model.Documents.LastOrDefault();
                        result += $" تا {lastDocument?.Code}";
                    }
                    
                    break;
                case ProcessType.CreatePdf:
                    var pdfProcess = JsonConvert.DeserializeObject<StatementPdfRequirements>(JsonConvert.SerializeObject(inputData));
                    result = $"{ProcessLabels.CreatePdf} {pdfProcess.Title}";
                    break;
                case ProcessType.GetStatement:
                    var nodeReportProcess = JsonConvert.DeserializeObject<NodeDeleteModel>(JsonConvert.SerializeObject(inputData));
                    // The title reports how many ids the request holds.
                    result = $"{ProcessLabels.GetStatement} {nodeReportProcess.IdList.Count} مورد";
                    break;
                case ProcessType.Consolidation:
                    var consolidationProcess = JsonConvert.DeserializeObject<ConsolidationProcessModel>(JsonConvert.SerializeObject(inputData));
                    result = $"{ProcessLabels.Consolidation} دوره {consolidationProcess.PeriodTitle} ایجاد شده توسط کاربر";
                    break;
                case ProcessType.Connection:
                    var connectionProcess = JsonConvert.DeserializeObject<ConnectionRunModel>(JsonConvert.SerializeObject(inputData));
                    result = $"{ProcessLabels.Connection} {connectionProcess.Name} برای رکوردهای دوره {connectionProcess.PeriodTitle} ایجاد شده توسط کاربر";
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// Moves a job to InProgress at 1% and records its step and time estimate, without checking
        /// the current status. SetPercent and IncreasePercent ignore a job until this has run.
        /// </summary>
        public void InitializeProcess(string id, int incrementValue, long remainingSeconds = 0)
        {
            var filter = Builders<ProcessingItem>.Filter.Eq(x => x.Id, ObjectId.Parse(id));

            var update = Builders<ProcessingItem>.Update
                .Set(x => x.ProcessStatus, ProcessStatus.InProgress)
                .Set(x => x.IncrementValue, incrementValue)
                .Set(x => x.RemainingSeconds, remainingSeconds)
                .Set(x => x.Percent, 1)
                .Set(x => x.LastUpdateTime, DateTime.Now.ToUniversalTime());
            _collection.UpdateOne(filter, update);
        }

        /// <summary>
        /// Picks the outcome in this order: any error closes the job as DoneWithError, Percent 100
        /// closes it as DoneSuccess, Percent 0 closes it as Aborted, and anything else is a
        /// progress write. For example, Percent 100 with one error ends as DoneWithError. Other
        /// Percent values are not stored; progress moves by IncrementValue instead.
        /// </summary>
        public void UpdateProcess(ProcessingUpdateModel model)
        {
            if (CollectionHelpers.HasItems(model.Output.Errors))
            {
                SaveData(model.Id, model.Output, ProcessStatus.DoneWithError, 100);
            }
            else if (model.Percent == 100)
            {
                SaveData(model.Id, model.Output, ProcessStatus.DoneSuccess, 100);
            }
            else if (model.Percent == 0)
            {
                SaveData(model.Id, model.Output, ProcessStatus.Aborted, 100);
            }
            else
            {
                SaveData(model.Id, model.Output);
            }


            


        }

        /// <summary>
        /// Closing write: sets Closed, which makes later Cancel calls no-ops, fixes the final
        /// status and percent, zeroes RemainingSeconds and replaces the output.
        /// </summary>
        private void SaveData(string id, ProcessOutputModel outputModel, ProcessStatus status, int percent)
        {
            var filter = Builders<ProcessingItem>.Filter.Eq(x => x.Id, ObjectId.Parse(id));
            var update = Builders<ProcessingItem>.Update
                .Set(x => x.LastUpdateTime, DateTime.Now.ToUniversalTime())
                .Set(x => x.Closed, true)
                .Set(x => x.ProcessStatus, status)
                .Set(x => x.Percent, percent)
                .Set(x => x.RemainingSeconds, 0)
                .Set(x => x.OutputData, JsonConvert.SerializeObject(outputModel));

            _collection.UpdateOne(filter, update);
        }

        /// <summary>
        /// Progress write: always stores the output and time, then moves the percent by
        /// IncrementValue according to the current status. Queued or terminal jobs keep their
        /// percent.
        /// </summary>
        private void SaveData(string id, ProcessOutputModel outputModel)
        {
            var filter = Builders<ProcessingItem>.Filter.Eq(x => x.Id, ObjectId.Parse(id));

            var process = GetProcess(id);
            var update = Builders<ProcessingItem>.Update
                .Set(x => x.LastUpdateTime, DateTime.Now.ToUniversalTime())
                .Set(x => x.OutputData, JsonConvert.SerializeObject(outputModel));


            switch (process.ProcessStatus)
            {
                case ProcessStatus.InProgress:

                    // Counts up for running jobs, capped at 99; for example, 90 plus 15 is stored
                    // as 99.
                    var percent = process.Percent + process.IncrementValue;
                    update = update.Set(x => x.Percent, percent < 100 ? percent : 99);

                    break;

                case ProcessStatus.Reverting:

                    // Counts down for reverting jobs, floored at 1; for example, 40 minus 15 gives
                    // 25, while 10 minus 15 is stored as 1.
                    var percent2 = process.Percent - process.IncrementValue;
                    update = update.Set(x => x.Percent, percent2 > 0 ? percent2 : 1);

                    break;
            }
            
            

            _collection.UpdateOne(filter, update);
        }

        /// <summary>
        /// Reads the job straight from the collection, with no AppServer condition.
        /// </summary>
        public ProcessStatus GetProcessStatus(string id)
        {
            var filter = Builders<ProcessingItem>.Filter.Eq(x => x.Id, ObjectId.Parse(id));

            var process = _collection.Find(filter).FirstOrDefault();

            return process.ProcessStatus;
        }

        /// <summary>
        /// Each input getter deserializes the stored InputData into one request type, so the caller
        /// must pick the getter that matches the job's ProcessType.
        /// </summary>
        public StatementPdfRequirements GetPdfProcessInput(string id)
        {
            var processInput = GetProcess(id);
            return JsonConvert.DeserializeObject<StatementPdfRequirements>(processInput.InputData);
        }

        public DocumentCalculateModel GetDocumentProcessInput(string id)
        {
            var processInput = GetProcess(id);
            return JsonConvert.DeserializeObject<DocumentCalculateModel>(processInput.InputData);
        }

        public NodeDeleteModel GetNodeReportProcessInput(string id)
        {
            var processInput = GetProcess(id);
            return JsonConvert.DeserializeObject<NodeDeleteModel>(processInput.InputData);
        }

        public ConsolidationProcessModel GetConsolidationProcessInput(string id)
        {
            var processInput = GetProcess(id);
            return JsonConvert.DeserializeObject<ConsolidationProcessModel>(processInput.InputData);
        }

        public ConnectionRunModel GetConnectionRunProcessInput(string id)
        {
            var processInput = GetProcess(id);
            return JsonConvert.DeserializeObject<ConnectionRunModel>(processInput.InputData);
        }

        /// <summary>
        /// Shared lookup for the per-job methods; returns null when no document has this id, and
        /// does not filter by app server.
        /// </summary>
        private ProcessingItem GetProcess(string id)
        {
            var filter = Builders<ProcessingItem>.Filter.Eq(x => x.Id, ObjectId.Parse(id));

            return _collection.Find(filter).FirstOrDefault();
        }
    }
}
