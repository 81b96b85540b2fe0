/*
 * Stores connection records per company and controller kind, keeps their integer priorities in
 * order, and runs the external executable that a connection names. Create, update and delete go
 * through the unit of work and commit at once. Priority moves run base-class helpers over the
 * company-and-controller query, then give each returned view model the period id and call
 * ReadFromValueCollection. A run turns the connection's parameters and the caller's values into
 * command-line arguments and writes an unfinished ConnectionHistory row. It then calls
 * ExternalModuleExecutor, marks that row finished, and turns the exit code into output files,
 * errors or warnings read from the run folder. PrepareToCompleteRun later uses the newest finished
 * history row to find that run's JSON outputs and builds balance sheet or dynamic table insert
 * models from them.
 */
using AutoMapper;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;
using Domino.FileIO.Utility;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Hosting;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Connections and their run histories come from the same unit of work, so one Commit saves
    /// pending changes to both sets.
    /// </summary>
    public class ConnectionService : BaseSqlStoredService, IConnectionService
    {
        /// <summary>
        /// Connection rows; the list and priority methods narrow them to one company
        /// (CreatedByCategoryId) and one ControllerName through GetAllConnection.
        /// </summary>
        private readonly IDbSet<Connection> _connections;
        /// <summary>
        /// One row per started run per user. Finished stays false while the module executes, and
        /// FolderName later locates that run's output folder.
        /// </summary>
        private readonly IDbSet<ConnectionHistory> _connectionHistories;

        private readonly IProcessService _processService;
        private readonly ICompanyService _companyService;
        private readonly ICommonService _commonService;

        public ConnectionService(IMapper mapper, IUnitOfWork uow, IProcessService processService, ICompanyService companyService, ICommonService commonService)
            : base(uow, mapper)
        {
            _processService = processService;
            _companyService = companyService;
            _commonService = commonService;
            // _uow is the unit of work handed to the base constructor; both sets are taken from it
            // so they share its change tracking.
            _connections = _uow.Set<Connection>();
            _connectionHistories = _uow.Set<ConnectionHistory>();
        }

        /// <summary>
        /// Stays IQueryable so callers can add filters or ordering before anything is read from the
        /// database; the company id is compared against CreatedByCategoryId.
        /// </summary>
        private IQueryable<Connection> GetAllConnection(int companyId, ControllerName controllerName)
        {
            return _connections.Where(c => c.CreatedByCategoryId == companyId && c.ControllerName == controllerName);
        }

        public Connection GetConnection(int id)
        {
            return _connections.FirstOrDefault(c => c.Id == id);
        }

        /// <summary>
        /// Commit runs before mapping back, so the view model carries the identity the database
        /// assigned; Added marks the result as a new record for the caller.
        /// </summary>
        public ConnectionViewModel Create(ConnectionAddModel model)
        {
            var entity = _mapper.Map<Connection>(model);
            _connections.Add(entity);
            _uow.Commit();
            var result = _mapper.Map<ConnectionViewModel>(entity);
            result.Added = true;
            return result;
        }

        /// <summary>
        /// The model is cast to ConnectionAddModel several times, so the runtime object passed in
        /// must be a ConnectionAddModel or a subclass of it.
        /// </summary>
        public ConnectionViewModel Update(ConnectionViewModel model)
        {
            var original = _connections.FirstOrDefault(c => c.Id == model.Id);

            // For module connections, non-string parameters keep their old per-period default
            // values, except the entry whose key is NumToken formatted with the current PeriodId.
            // That entry is dropped so the newly submitted value for this period replaces it. For
            // example, old entries for periods 5 and 6, edited while in period 6, keep only the
            // period 5 entry alongside the new ones.
            if (original.ControllerName == ControllerName.ModuleConnection)
            {
                var originalProperties = original.ConnectionProperties;
                var updatedProperties = ((ConnectionAddModel) model).ModuleConnectionProperties();

                foreach (var newParameter in updatedProperties.Parameters)
                {
                    if (newParameter.ParameterType != ParameterType.String)
                    {
                        var oldParameter = originalProperties.Parameters.FirstOrDefault(a => a.Key == newParameter.Key);
                        if (oldParameter?.DefaultValueCollection != null && CollectionHelpers.HasItems(oldParameter.DefaultValueCollection))
                        {
                            newParameter.DefaultValueCollection.AddRange(
                                oldParameter.DefaultValueCollection.Where(
                                    a => a.Key != string.Format(ErrorCodes.NumToken, ((ConnectionAddModel)model).PeriodId)));
                        }
                    }
                }

                // The merged properties are serialized back to JSON into the stored Properties
                // text.
                original.Properties = JsonConvert.SerializeObject(updatedProperties);
            }
            else
            {
                // Other controller kinds store whatever GetRightProperties produces and merge no
                // old defaults.
                original.Properties = ((ConnectionAddModel) model).GetRightProperties();
            }

            original.Name = ((ConnectionAddModel) model).Name;
            // Only this record's priority changes here; shifting the other connections is done
            // separately through RearrangePrioritiesBeforeUpdate.
            original.Priority = ((ConnectionAddModel) model).Priority;

            _uow.MarkAsChanged(original);
            _uow.Commit();
            return _mapper.Map<ConnectionViewModel>(original);
        }

        public void Delete(int id)
        {
            var connection = _connections.FirstOrDefault(c => c.Id == id);
            // An unknown id is a no-op, and no history rows are touched.
            if (connection == null)
            {
                return;
            }
            _connections.Remove(connection);
            _uow.Commit();

            // History rows for the removed connection are deleted by query after the connection
            // removal has already been committed.
            _uow.DeleteFromQuery<ConnectionHistory>( ch=> ch.ConnectionId == id);
        }

        public int GetLastPriority(int companyId, ControllerName controllerName)
        {
            // The last priority is computed by the base helper over this company's connections of
            // the given controller kind only.
            return this.GetLastPriority(GetAllConnection(companyId, controllerName));
        }

        public ResponseWithPriorityModel<ConnectionViewModel> IncreaseOrDecreasePriority(ChangePriorityModel model)
        {
            // The converted input gets its entity name filled before it is stored back on
            // model.InputData, so callers reading InputData see the filled value.
            var inputData = model.GetConnectionChangePriorityModel();

            this.FillEntityName<Connection>(inputData, inputData.Id, model.ControllerName);
            model.InputData = inputData;

            var all = GetAllConnection(model.CompanyId, model.ControllerName);
            var response = this.IncreaseOrDecreasePriority<Connection, ConnectionViewModel>(all, inputData.Id, inputData.Direction);
            // PeriodId is assigned before ReadFromValueCollection is called on each returned
            // model, the same order used throughout this class.
            response.Models.ForEach(m =>
            {
                m.PeriodId = model.PeriodId;
                m.ReadFromValueCollection();
            });

            return response;
        }

        public List<ConnectionViewModel> RearrangePrioritiesBeforeCreate(int companyId, ControllerName controllerName, int priority, int periodId)
        {
            var all = GetAllConnection(companyId, controllerName);
            // The base helper shifts any existing connection that already holds the requested
            // priority so the new one can take it; 23 is passed through as the helper's last
            // argument.
            var result = this.DecreasePriorityIfFoundRepetitivePriority<Connection, ConnectionViewModel>(all, priority, 23).ToList();
            result.ForEach(
                m =>
                {
                    m.PeriodId = periodId;
                    m.ReadFromValueCollection();
                });
            return result;
        }

        public List<ConnectionViewModel> RearrangePrioritiesBeforeUpdate(int companyId, ControllerName controllerName, int oldPriority, int newPriority)
        {
            var all = GetAllConnection(companyId, controllerName);
            // This calls the generic base ChangePriority, not the private overload below. Its
            // models, unlike the other rearrange results, get no PeriodId and no
            // ReadFromValueCollection call.
            return ChangePriority<Connection, ConnectionViewModel>(all, oldPriority, newPriority, 23).ToList();
        }

        public bool IsLowerPriorityExist(int companyId, ControllerName controllerName, int targetPriority)
        {
            return GetAllConnection(companyId, controllerName).IsLowerPriorityExist(targetPriority);
        }

        public List<ConnectionViewModel> RearrangePrioritiesAfterDelete(int companyId, ControllerName controllerName, int targetPriority)
        {
            var all = GetAllConnection(companyId, controllerName);
            // The base helper closes the gap left at targetPriority by moving the later
            // connections up; 24 is passed through unchanged.
            return this.IncreasePriorityAfterDelete<Connection, ConnectionViewModel>(all, targetPriority, 24).ToList();
        }

        public void FillResponseModel(ResponseWithPriorityModel<ConnectionViewModel> response, int periodId, int companyId, ControllerName controllerName)
        {
            response.Models.ForEach(
                m =>
                {
                    m.PeriodId = periodId;
                    m.ReadFromValueCollection();
                });
            // LastPriority is read again from the database after the models are filled, so it
            // reflects any committed changes.
            response.LastPriority = GetLastPriority(companyId, controllerName);
        }

        public ConnectionPageModel FilterBy(ConnectionFilterModel model)
        {
            // The whole company-and-controller set is loaded into memory, and Total counts all of
            // it because no paging is applied.
            var connections = GetAllConnection(model.CompanyId, model.ControllerName).ToList();
            // Any zero priority triggers renumbering of every connection by creation time before
            // sorting. For example, connections created in the order A, B, C with priorities 0, 2,
            // 0 become 1, 2, 3.
            if (connections.Any(c => c.Priority == 0))
            {
                // The entities in this list are the same objects renumbered there, so the
                // following OrderBy by Priority sees the new values.
                UpdateAllPriorities(connections);
            }

            var result = new ConnectionPageModel
            {
                List = _mapper.Map<List<ConnectionViewModel>>(connections.OrderBy(c => c.Priority).ToList()),
                Total = connections.Count,
                LastPriority = GetLastPriority(model.CompanyId, model.ControllerName),
                Permissions = FindPermissions(model.PermissionTypes ?? new List<PermissionType>(), model.ControllerName)
            };
            result.List.ForEach(
                m =>
                {
                    m.PeriodId = model.PeriodId;
                    m.ReadFromValueCollection();
                });
            return result;
        }

        public List<ConnectionApiModel> GetConnectionsByName(string name)
        {
            // The name must match exactly, across every company, and only ApiConnection records
            // are returned.
            var connections = _connections.Where(c => c.Name == name && c.ControllerName == ControllerName.ApiConnection).ToList();
            return connections.Select(c => new ConnectionApiModel
            {
                Id = c.Id,
                Name = c.Name,
                CompanyId = c.CreatedByCategoryId,
                CompanyName = _companyService.Get(c.CreatedByCategoryId, null)?.Name,
                Parameters = (c.ConnectionProperties?.Parameters ?? new List<ModuleConnectionParameter>()).Select(p => new ConnectionParameterApiModel
                {
                    Key = p.Key,
                    DefaultValue = p.DefaultValue,
                    DefaultValueCollection = p.DefaultValueCollection
                }).ToList()
            }).ToList();
        }

        public ControllerName GetConnectionController(int id)
        {
            // The id must exist: GetConnection returns null for an unknown id, and reading
            // ControllerName from it then throws.
            return GetConnection(id).ControllerName;
        }

        private void UpdateAllPriorities(List<Connection> connections)
        {
            // Reassigning the parameter only reorders this local list; the caller's list keeps its
            // order but sees the changed Priority values on the shared entities.
            connections = connections.OrderBy(c => c.TimeCreated).ToList();
            var priority = 1;
            connections.ForEach(
                c =>
                {
                    c.Priority = priority;
                    _uow.MarkAsChanged(c);
                    // Priorities run 1, 2, 3 and so on in TimeCreated order, and all changes are
                    // saved with a single Commit.
                    ++priority;
                });
            _uow.Commit();
        }

        public List<ConnectionPermission> FindPermissions(List<PermissionType> userPermissions, ControllerName controllerName)
        {
            // Run is the only permission this method can grant; a controller name not listed in
            // the switch returns an empty list.
            var result = new List<ConnectionPermission>();
            switch (controllerName)
            {
                case ControllerName.ModuleConnection:
                    // Values are compared as integers because the user permissions and the
                    // required permission are matched by their numeric values.
                    if (userPermissions.Any(p => (int) p == (int) PermissionType.ViewConnections))
                    {
                        result.Add(ConnectionPermission.Run);
                    }
                    break;
                case ControllerName.ApiConnection:
                    if (userPermissions.Any(p => (int) p == (int) PermissionType.ViewApiConnection))
                    {
                        result.Add(ConnectionPermission.Run);
                    }
                    break;
                case ControllerName.LocalConnection:
                    if (userPermissions.Any(p => (int) p == (int) PermissionType.ViewLocalConnection))
                    {
                        result.Add(ConnectionPermission.Run);
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns the company's connections at or above the given priority, sorted by priority and
        /// already read into memory.
        /// </summary>
        private List<Connection> GetAllConnection(int companyId, ControllerName controllerName, int priority)
        {
            return GetAllConnection(companyId, controllerName)
                .OrderBy(c => c.Priority)
                .Where(c => c.Priority >= priority)
                .ToList();
        }

        /// <summary>
        /// Sorts by current priority and assigns consecutive numbers from startPriority. For
        /// example, priorities 4, 5, 6 with start 3 become 3, 4, 5. Entities are only marked
        /// changed, so the caller must Commit.
        /// </summary>
        private void ReArrangePriorities(List<Connection> connections, int startPriority)
        {
            connections = connections.OrderBy(c => c.Priority).ToList();
            foreach (var connection in connections)
            {
                connection.Priority = startPriority;
                _uow.MarkAsChanged(connection);
                startPriority++;
            }
        }

        /// <summary>
        /// Returns the neighbours renumbered so a connection can move from oldPriority to
        /// newPriority; nothing is committed here.
        /// </summary>
        private List<Connection> ChangePriority(int companyId, ControllerName controllerName, int oldPriority, int newPriority)
        {
            var all = GetAllConnection(companyId, controllerName);
            var result = new List<Connection>();
            // A target past the current last priority moves every connection after oldPriority up
            // by one, starting at oldPriority.
            if (GetLastPriority(companyId, controllerName) < newPriority)
            {
                result = all.Where(c => c.Priority > oldPriority).ToList();
                ReArrangePriorities(result, oldPriority);
            }
            else if (oldPriority > newPriority)
            {
                // Moving up the list, for example from 5 to 2: connections at 2, 3 and 4 become 3,
                // 4 and 5, which frees slot 2.
                result = all.Where(c => c.Priority >= newPriority && c.Priority < oldPriority).ToList();
                ReArrangePriorities(result, newPriority + 1);
            }
            else if (oldPriority < newPriority)
            {
                // Moving down the list, for example from 2 to 5: connections at 3, 4 and 5 become
                // 2, 3 and 4, which frees slot 5.
                result = all.Where(c => c.Priority > oldPriority && c.Priority <= newPriority).ToList();
                ReArrangePriorities(result, oldPriority);
            }

            // When oldPriority equals newPriority and is not past the last priority, no branch
            // runs and the list is empty.
            return result;

        }

        public ErrorMessage TableUsedInConnection(int companyId, int tableCode)
        {
            // Only ApiConnection records of the company are checked.
            var all = GetAllConnection(companyId, ControllerName.ApiConnection);
            foreach (var connection in all.ToList())
            {
                var parameters = connection.ConnectionProperties.Parameters;
                // Matches when a parameter's DefaultValue equals NumToken formatted with the table
                // code; DefaultValueCollection entries are not checked.
                if (parameters.Any(a => a.DefaultValue == string.Format(ErrorCodes.NumToken, tableCode)))
                {
                    var result = new ErrorMessage
                    {
                        Code = ErrorCodes.TableCantBeArchivedDueToConnection,
                        KeyValues =
                        {
                            new KeyValuePair
                            {
                                Key = Titles.ConnectionName,
                                Value = connection.Name
                            }
                        }
                    };
                    // Returns the first matching connection's name as the error; a null result
                    // means no connection references the table.
                    return result;
                }
            }
            return null;
        }

        public ErrorMessage CheckRunningConnection(int connectionId, string userId)
        {
            // Only this user's unfinished runs block a new run; other users may run the same
            // connection at the same time.
            var connectionHistory = _connectionHistories.Any(
                x => x.ConnectionId == connectionId
                    && x.UserId == userId
                    && x.Finished == false);

            if (connectionHistory == false)
            {
                return null;
            }

            return new ErrorMessage
            {
                Code = ErrorCodes.ThereIsARunningInstanceOfConnection,
            };
        }

        public string GetConnectionTitle(int connectionId)
        {
            // Returns null when no connection has this id.
            return _connections.FirstOrDefault(c => c.Id == connectionId)?.Name;
        }

        public void SaveFileParameters(ConnectionRunModel model)
        {
            // Only parameter values carrying non-blank File content are written to disk.
            if (model.ParameterValues.Any(c => !string.IsNullOrWhiteSpace(c.File)))
            {
                var fileParameters = model.ParameterValues
                    .Where(c => !string.IsNullOrWhiteSpace(c.File))
                    .ToList();
                foreach (var uploadFileModel in fileParameters)
                {
                    // Builds the stored name as user id, connection id, parameter key, a random
                    // number from 1000 to 9999, and the file type text passed through
                    // FirstCharToLower, all joined by hyphens. For example, user u1, connection 7
                    // and key input give u1-7-input-4821- followed by that type text.
                    var fileFormat = $"{uploadFileModel.Key}-{new Random().Next(1000, 9999)}-{uploadFileModel.FileType.ToString().FirstCharToLower()}";
                    var fileName = $"{model.UserId}-{model.ConnectionId}-{fileFormat}";
                    // SavedPath keeps whatever path FileUtility.GenerateFile returns;
                    // FillParameterInputs later maps that path for table parameters.
                    uploadFileModel.SavedPath = FileUtility.GenerateFile(uploadFileModel.FileBytes, Titles.UploadsFolderAddress, fileName);
                    uploadFileModel.FileName = fileName;
                    // File is cleared after saving, so calling this method again skips parameters
                    // it has already written.
                    uploadFileModel.File = string.Empty;
                }
            }
        }

        public void DeleteFileParameters(ConnectionRunModel model)
        {
            //Deleting the uploaded files.
            if (model.ParameterValues.All(c => string.IsNullOrWhiteSpace(c.SavedPath)))
            {
                return;
            }
            var filesToBeDeleted = model.ParameterValues
                .Where(c => !string.IsNullOrWhiteSpace(c.SavedPath))
                .ToList();
            foreach (var parameter in filesToBeDeleted)
            {
                FileUtility.Delete(parameter.SavedPath);
            }
        }

        public ConnectionResponseModel RunProcess(ConnectionRunModel model,ProcessingUpdateModel updateModel)
        {
            // The progress increment is set before the connection is looked up and run.
            _processService.SetIncrementValue(updateModel.Id, 4);
            var connection = _connections.FirstOrDefault(c => c.Id == model.ConnectionId);
            return RunProcess(connection, model, updateModel);
        }

        private ConnectionResponseModel RunProcess(Connection connection, ConnectionRunModel model,ProcessingUpdateModel updateModel)
        {
            var result = new ConnectionResponseModel
            {
                ControllerName = connection.ControllerName
            };
            var moduleProperties = connection.ConnectionProperties;
            var parameterInputs = FillParameterInputs(moduleProperties.Parameters, model.ParameterValues,model.PeriodId);
            // Parameter errors go to both the result and the process output and stop the run
            // before any history row is written or the module starts.
            if (parameterInputs.Item2.Any())
            {
                result.Errors.AddRange(parameterInputs.Item2);
                updateModel.Output.Errors.AddRange(parameterInputs.Item2);
                return result;
            }

            var subFileName = moduleProperties.ExecutableFileName;
            // Drops everything from the last occurrence of the executable extension onward. For
            // example, a name made of calc followed by that extension becomes calc.
            var fileName = subFileName.Contains(Titles.ExecutableFileExtension)
                ? subFileName.Remove(subFileName.LastIndexOf(Titles.ExecutableFileExtension, StringComparison.Ordinal))
                : subFileName;

            var folderName = DateTime.Now.ToFullDateTimeString();
            // The executable is expected at ExternalModuleFolder, then the bare name as a folder,
            // then the bare name plus the extension inside it.
            var args = $"{SettingsGenerator.ExternalModuleFolder}{fileName}\\{fileName}{Titles.ExecutableFileExtension}";
            // Called with a null folder, so this is the per-user folder; the timestamped run
            // folder is appended separately when outputs are read.
            var moduleFolderName = GetFolderName(fileName, model.UserId, null);

            //Start Calculating
            SaveConnectionHistory(connection.Id, model.UserId, folderName);
            // Progress updates bracket the module execution: the process is updated and its
            // increment set before the call, then the percent is set to 70 and the increment to 15
            // after it returns.
            _processService.UpdateProcess(updateModel);
            _processService.SetIncrementValue(updateModel.Id, 1);
            var resultCode = ExternalModuleExecutor.ExecuteModule(args, parameterInputs.Item1, moduleFolderName, folderName, model.PeriodId, connection.Name,updateModel.Id);
            _processService.SetPercent(updateModel.Id, 70);
            _processService.SetIncrementValue(updateModel.Id, 15);

            // The history row is closed and the uploaded input files are deleted for every exit
            // code, before the result is interpreted.
            SetConnectionHistoryAsFinished(connection.Id, model.UserId);
            DeleteFileParameters(model);
            //Making Result.
            switch (resultCode)
            {
                // Exit code 0 collects the output files. ShouldContinue is true only when JSON
                // files exist for module or API connections.
                case 0:
                    result.OutputFiles = FindOutputJsonFiles(moduleFolderName,folderName, true);
                    result.ShouldContinue = CheckExistenceOfOutput(connection.ControllerName, moduleFolderName, folderName);
                    break;

                // Exit code -1 reads the module's message file. Errors or warnings are copied to
                // both the result and the process output, and output files are collected either
                // way.
                case -1:
                    var messageResult = ReadModuleMessage(moduleFolderName, folderName);
                    if (messageResult != null)
                    {
                        switch (messageResult.Item1)
                        {
                            case MessageType.Error:
                                result.Errors.AddRange(messageResult.Item2);
                                updateModel.Output.Errors.AddRange(messageResult.Item2);
                                break;
                            case MessageType.Warning:
                                result.Warnings.AddRange(messageResult.Item2);
                                // A warning still lets the flow continue when JSON output exists;
                                // an error leaves ShouldContinue unset.
                                result.ShouldContinue = CheckExistenceOfOutput(connection.ControllerName, moduleFolderName, folderName);
                                updateModel.Output.Warnings.AddRange(messageResult.Item2);
                                break;
                        }
                    }
                    result.OutputFiles = FindOutputJsonFiles(moduleFolderName, folderName, true);
                    break;

                // Exit code 1 returns the result with no outputs, errors or warnings.
                case 1:
                    break;

                // Any other exit code becomes one NonDefinedErrorWithCode error formatted with
                // that code, added separately to the result and to the process output.
                default:
                    result.Errors.Add(new ErrorMessage{Code = string.Format(ErrorCodes.NonDefinedErrorWithCode,resultCode)});
                    updateModel.Output.Errors.Add(new ErrorMessage { Code = string.Format(ErrorCodes.NonDefinedErrorWithCode, resultCode) });
                    break;
            }
            return result;
        }

        public ConnectionResponseModel Run(ConnectionRunModel model)
        {
            var connection = _connections.FirstOrDefault(c => c.Id == model.ConnectionId);
            return Run(connection, model);
        }

        /// <summary>
        /// Same steps as RunProcess, but with no progress updates and no deletion of uploaded
        /// files. Output file addresses are built as relative paths instead of being saved through
        /// the common service, and ControllerName is not set on the result.
        /// </summary>
        private ConnectionResponseModel Run(Connection connection, ConnectionRunModel model)
        {
            var result = new ConnectionResponseModel();
            var moduleProperties = connection.ConnectionProperties;
            var parameterInputs = FillParameterInputs(moduleProperties.Parameters, model.ParameterValues,model.PeriodId);
            if (parameterInputs.Item2.Any())
            {
                result.Errors.AddRange(parameterInputs.Item2);
                return result;
            }
            var subFileName = moduleProperties.ExecutableFileName;
            var fileName = subFileName.Contains(Titles.ExecutableFileExtension)
                ? subFileName.Remove(subFileName.LastIndexOf(Titles.ExecutableFileExtension, StringComparison.Ordinal))
                : subFileName;
            var folderName = DateTime.Now.ToFullDateTimeString();
            var args = $"{SettingsGenerator.ExternalModuleFolder}{fileName}\\{fileName}{Titles.ExecutableFileExtension}";
            var moduleFolderName = GetFolderName(fileName, model.UserId, null);

            SaveConnectionHistory(connection.Id, model.UserId, folderName);
            // An empty string is passed where RunProcess passes the process id.
            var resultCode = ExternalModuleExecutor.ExecuteModule(args, parameterInputs.Item1, moduleFolderName, folderName, model.PeriodId, connection.Name,string.Empty);
            SetConnectionHistoryAsFinished(connection.Id, model.UserId);

            switch (resultCode)
            {
                case 1:
                    return result;
                case 0:
                    result.OutputFiles = FindOutputJsonFiles(moduleFolderName, folderName, false);
                    result.ShouldContinue = CheckExistenceOfOutput(connection.ControllerName, moduleFolderName, folderName);
                    return result;
                case -1:
                    var messageResult = ReadModuleMessage(moduleFolderName, folderName);
                    if (messageResult != null)
                    {
                        switch (messageResult.Item1)
                        {
                            case MessageType.Error:
                                result.Errors.AddRange(messageResult.Item2);
                                break;
                            case MessageType.Warning:
                                result.Warnings.AddRange(messageResult.Item2);
                                result.ShouldContinue = CheckExistenceOfOutput(connection.ControllerName, moduleFolderName, folderName);
                                break;
                        }
                    }
                    result.OutputFiles = FindOutputJsonFiles(moduleFolderName, folderName, false);
                    return result;
                default:
                    result.Errors.Add(new ErrorMessage { Code = string.Format(ErrorCodes.NonDefinedErrorWithCode, resultCode)});
                    return result;
            }
        }

        private void SaveConnectionHistory(int connectionId,string userId,string folderName)
        {
            // Commit happens immediately so the unfinished row is visible to
            // CheckRunningConnection while the module is still executing.
            var newInstance = new ConnectionHistory
            {
                ConnectionId = connectionId,
                UserId = userId,
                FolderName = folderName,
                Finished = false
            };
            _connectionHistories.Add(newInstance);
            _uow.Commit();
        }

        private void SetConnectionHistoryAsFinished(int connectionId, string userId)
        {
            // Closes one unfinished row for this connection and user, picked by FirstOrDefault
            // with no ordering; if none exists the call does nothing.
            var query = _connectionHistories.FirstOrDefault(
                x => x.ConnectionId == connectionId
                    && x.UserId == userId
                    && x.Finished == false);

            if (query == null)
            {
                return;
            }

            query.Finished = true;
            _uow.MarkAsChanged(query);
            _uow.Commit();
        }

        /// <summary>
        /// With no folder the result is ExternalModuleFolder + module + "\" + userId; with a
        /// folder, that folder is appended after another backslash. Callers replace backslashes
        /// with slashes before MapPath.
        /// </summary>
        private string GetFolderName(string moduleFolderName,string userId,string folderName)
        {
            return string.IsNullOrWhiteSpace(folderName)
                ? $"{SettingsGenerator.ExternalModuleFolder}{moduleFolderName}\\{userId}"
                : $"{SettingsGenerator.ExternalModuleFolder}{moduleFolderName}\\{userId}\\{folderName}";
        }

        /// <summary>
        /// Returns the command-line arguments as Item1 and the parameter errors as Item2; callers
        /// stop the run whenever Item2 has entries.
        /// </summary>
        private Tuple<List<string>, List<ErrorMessage>> FillParameterInputs(List<ModuleConnectionParameter> parameters, List<ConnectionParameterValue> values, int periodId)
        {
            var result = new List<string>();
            var warnings = new List<ErrorMessage>();
            if (CollectionHelpers.HasItems(parameters))
            {
                foreach (var parameter in parameters)
                {
                    // A table parameter produces an argument only when the caller supplied a value
                    // with a SavedPath, so a missing table value adds neither an argument nor an
                    // error.
                    if (parameter.ParameterType == ParameterType.Table)
                    {
                        var fileTypes = new List<FileType>
                        {
                            FileType.Excel,
                            FileType.Table,
                            FileType.TableH
                        };
                        var value = values.FirstOrDefault(a => a.Key == parameter.Key);
                        if (value != null && !string.IsNullOrWhiteSpace(value.SavedPath))
                        {
                            // Only Excel, Table and TableH uploads are accepted. Any other type
                            // adds an error naming the uploaded value, and no argument is emitted.
                            if (!fileTypes.Contains(value.FileType))
                            {
                                warnings.Add(new ErrorMessage
                                {
                                    Code = ErrorCodes.ParameterFileTypeIsNotAcceptable,
                                    KeyValues = new List<KeyValuePair>
                                    {
                                        new KeyValuePair
                                        {
                                            Key = ErrorCodes.FileName,
                                            Value = value.Name
                                        }
                                    }
                                });
                            }
                            else 
                            {
                                var pathRoute = HostingEnvironment.MapPath(value.SavedPath ?? string.Empty);
                                // The server-mapped path is wrapped in double quotes, giving for
                                // example --input "mapped path".
                                var command = $"--{parameter.Key} \"{pathRoute}\"";
                                result.Add(command);
                            }
                        }
                    }
                    else
                    {
                        var parameterValue = values.FirstOrDefault(a => a.Key == parameter.Key)?.Value ?? string.Empty;
                        // An empty supplied value falls back to the default entry keyed by
                        // NumToken formatted with the period id. When no such entry exists the
                        // value stays empty.
                        if (string.IsNullOrEmpty(parameterValue.ToString()) && CollectionHelpers.HasItems(parameter.DefaultValueCollection))
                        {
                            parameterValue =
                                parameter.DefaultValueCollection.FirstOrDefault(a => a.Key == string.Format(ErrorCodes.NumToken, periodId))?.Value ??
                                string.Empty;
                        }
                        // Non-table values are not quoted. For example, key rate with value 5
                        // gives --rate 5, and an empty value leaves --rate followed by a space.
                        var command = $"--{parameter.Key} {parameterValue}";
                        result.Add(command);
                    }
                }
            }
            return new Tuple<List<string>,List<ErrorMessage>>(result,warnings);
        }
        

        private List<FileProperty> FindOutputJsonFiles(string moduleFolderName, string folderName, bool generateOutput)
        {
            List<string> files;

            // A blank folderName reads the module folder itself instead of a run subfolder.
            var folder = string.IsNullOrWhiteSpace(folderName) ? moduleFolderName : $"{moduleFolderName}\\{folderName}";
            files = Directory.GetFiles(HostingEnvironment.MapPath(folder.Replace('\\', '/'))).ToList();
            // Keeps every file except JSON files and any file whose path contains the message file
            // name.
            files = files.Where(
                a => !a.EndsWith(Titles.JsonFileExtension)
                    && !a.Contains(Titles.MessageFileName)).ToList();

            var result = new List<FileProperty>();
            files.ForEach(
                a =>
                {
                    var file = a.Substring(a.LastIndexOf(Titles.Slash) + 1);
                    var fileName = Path.GetFileName(a);
                    if (generateOutput)
                    {
                        // With generateOutput the file is registered through
                        // _commonService.SaveFilePath using the type detected from its name, and
                        // the returned value becomes the address.
                        var address = _commonService.SaveFilePath(a, FileUtility.DetectFileType(fileName), false);
                        result.Add(new FileProperty
                        {
                            Address = address,
                            FileName = file,
                            FileType = FileType.Output
                        });
                    }
                    else
                    {
                        result.Add(new FileProperty
                        {
                            Address = $"{folder.RemoveTilde()}\\{file}".Replace('\\', '/'),
                            FileName = file,
                            FileType = FileType.Output
                        });
                    }
                });
            return result;
        }

        private bool CheckExistenceOfOutput(ControllerName controllerName, string moduleFolderName, string folderName)
        {
            // Only module and API connections can report output to continue with; any other
            // controller kind returns false.
            switch (controllerName)
            {
                case ControllerName.ModuleConnection:
                case ControllerName.ApiConnection:
                    var folder = string.IsNullOrWhiteSpace(folderName) ? moduleFolderName : $"{moduleFolderName}\\{folderName}";
                    // True when the run folder holds at least one file with the JSON extension.
                    var files = Directory.GetFiles(HostingEnvironment.MapPath(folder.Replace('\\', '/')), $"*{Titles.JsonFileExtension}").ToList();
                    return files.Any();
                default:
                    return false;
            }
        }

        private Tuple<MessageType, List<ErrorMessage>> ReadModuleMessage(string moduleFolderName, string folderName)
        {
            // Looks for a file named exactly MessageFileName in the run folder; when none exists
            // the result is null and callers add no messages.
            var fileName = Directory.GetFiles(HostingEnvironment.MapPath($"{moduleFolderName}\\{folderName}".Replace('\\', '/')), Titles.MessageFileName).FirstOrDefault();
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            var content = File.ReadAllText(fileName);
            var message = JsonConvert.DeserializeObject<ConnectionMessage>(content);
            var result = new List<ErrorMessage>();
            foreach (var str in message.Messages)
            {
                // Each message line becomes a self-descriptive ErrorMessage whose Description is
                // the raw text.
                result.Add(new ErrorMessage
                {
                    SelfDescriptive = true,
                    Description = str
                });
            }
            // At most the first 10 messages are returned, tagged with the message type read from
            // the file.
            return new Tuple<MessageType, List<ErrorMessage>>(message.MessageType, result.Take(10).ToList());
        }

        public List<SelectItem> GetSelectListFromProcedure(string procedureName, int periodId)
        {
            // A blank name, or any name with characters other than word characters, dots and
            // square brackets, returns an empty list without querying. For example, dbo.[GetItems]
            // passes, while a name containing a space or semicolon does not.
            if (string.IsNullOrWhiteSpace(procedureName) || !Regex.IsMatch(procedureName, @"^[\w\.\[\]]+$"))
            {
                return new List<SelectItem>();
            }
            var parameters = new[]
            {
                new SqlParameter
                {
                    ParameterName = SqlStoredProcedureConstants.PeriodIdInputName,
                    SqlDbType = SqlDbType.Int,
                    Value = periodId,
                }
            };
            // The stored procedure separator constant is appended to the name, and the period id
            // is passed as a single int parameter.
            return _uow.GetRows<SelectItem>($"{procedureName}{SqlStoredProcedureConstants.StoredProcedureSeperator}", parameters).ToList();
        }

        public List<ConnectionParameterSelectList> GetConnectionCustomSelectLists(int connectionId, int periodId)
        {
            var result = new List<ConnectionParameterSelectList>();
            var connection = _connections.FirstOrDefault(c => c.Id == connectionId);

            if (connection == null)
            {
                return result;
            }

            // Only Int parameters get select lists; a connection that is not found, or has no such
            // parameters, gives an empty list.
            var parameters = connection.ConnectionProperties.Parameters.Where(p => p.ParameterType == ParameterType.Int).ToList();
            if (!CollectionHelpers.HasItems(parameters))
            {
                return result;
            }
            
            foreach (var parameter in parameters)
            {
                // Every Int parameter gets an entry, even when its CustomSelectSource is rejected
                // and its SelectList comes back empty.
                result.Add(new ConnectionParameterSelectList { Key = parameter.Key, SelectList = GetSelectListFromProcedure(parameter.CustomSelectSource, periodId) });
            }

            return result;
        }

        public void PrepareToCompleteRun(CompleteRunModel model)
        {
            var connection = _connections.FirstOrDefault(c => c.Id == model.ConnectionId);

            // Picks the most recent finished run by highest Id for this user and connection.
            // Without one, folderName is null and the user's module folder is read directly.
            var connectionHistory = _connectionHistories
                .OrderByDescending(ch => ch.Id)
                .FirstOrDefault(ch => ch.UserId == model.UserId && ch.ConnectionId == model.ConnectionId && ch.Finished);

            var folderName = connectionHistory?.FolderName;

            var outputFiles = FindOutputJsonFiles(connection, folderName, model.UserId)
                .Select(fp => fp.Address).ToList();

            // The branch follows model.ControllerName, not the stored connection's; other
            // controller kinds leave the model unchanged.
            switch (model.ControllerName)
            {
                case ControllerName.ModuleConnection:
                    SetBalanceSheetSettings(model, outputFiles);
                    break;
                case ControllerName.ApiConnection:
                    SetDynamicTableSettings(model, outputFiles);
                    break;
            }
        }

        private void SetBalanceSheetSettings(CompleteRunModel model, List<string> outputFiles)
        {

            // Collects outputs with Destination 0 into one new balance sheet; every other
            // Destination value names an existing sheet to update.
            var insertModel = new BalanceSheetInsertModel
            {
                CreatedByCategoryId = model.CompanyId,
                CreatedByUserId = model.UserId,
                PeriodId = model.PeriodId
            };
            var updateModelList = new List<AutoBalanceSheetUpdateModel>();

            foreach (var file in outputFiles)
            {
                // The tilde is added back because addresses were built with it removed, and
                // MapPath needs the application-relative form.
                var content = File.ReadAllText(HostingEnvironment.MapPath(Titles.Tilde + file));
                var json = JsonConvert.DeserializeObject<BalanceSheetModuleOutput>(content);
                var sheetId = json.Destination;
                switch (sheetId)
                {
                    case 0:
                        // Header fields come from the first Destination 0 output whose Title
                        // leaves the name non-blank; later outputs only add their files.
                        if (string.IsNullOrWhiteSpace(insertModel.Name))
                        {
                            insertModel.Name = json.Title;
                            insertModel.Description = json.Description;
                            insertModel.CurrencyType = json.CurrencyType;
                        }
                        insertModel.Files.Add(file);
                        break;
                    default:
                        // Outputs with the same sheet id share one update model. For example,
                        // files A (0), B (12) and C (12) give insert files [A] and one update for
                        // sheet 12 with [B, C].
                        var alreadyExist = updateModelList.FirstOrDefault(u => u.SheetId == sheetId);
                        if (alreadyExist == null)
                        {
                            updateModelList.Add(new AutoBalanceSheetUpdateModel
                            {
                                SheetId = sheetId,
                                PeriodId = model.PeriodId,
                                FileAddressList = new List<string> { file },
                                CompanyType = model.CompanyType
                            });
                        }
                        else
                        {
                            alreadyExist.FileAddressList.Add(file);
                        }
                        break;
                }
                // These are assigned inside the loop, so when there are no output files the model
                // keeps its previous values.
                model.BalanceSheetInsertModel = insertModel;
                model.AutoBalanceSheetUpdateModelList = updateModelList;
            }
        }

        private void SetDynamicTableSettings(CompleteRunModel model, List<string> outputFiles)
        {
            // All JSON output addresses go to one dynamic table insert, together with the period
            // and reference period.
            var dynamicTableModel = new DynamicTableInsertDataModel
            {
                CompanyId = model.CompanyId,
                PeriodId = model.PeriodId,
                ReferencePeriodId = model.ReferencePeriodId,
                Files = outputFiles
            };
            model.DynamicTableInsertDataModel = dynamicTableModel;
        }

        /// <summary>
        /// Lists only the JSON files of the given run folder and returns relative, forward-slash
        /// addresses; FileType is left unset.
        /// </summary>
        public List<FileProperty> FindOutputJsonFiles(Connection connection, string folderName, string userId)
        {
            var subFileName = connection.ConnectionProperties.ExecutableFileName;
            // Uses the same extension stripping as the run methods, so the module folder name
            // matches the one used during execution.
            var fileName = subFileName.Contains(Titles.ExecutableFileExtension)
                ? subFileName.Remove(subFileName.LastIndexOf(Titles.ExecutableFileExtension, StringComparison.Ordinal))
                : subFileName;

            var folder = GetFolderName(fileName, userId, folderName);
            var files = Directory.GetFiles(HostingEnvironment.MapPath(folder.Replace('\\', '/')), $"*{Titles.JsonFileExtension}").ToList();
            var result = new List<FileProperty>();
            files.ForEach(
                a =>
                {
                    var file = a.Substring(a.LastIndexOf(Titles.Slash) + 1);
                    result.Add(new FileProperty
                    {
                        Address = $"{folder.RemoveTilde()}\\{file}".Replace('\\', '/'),
                        FileName = file
                    });
                });
            return result;
        }
    }
}
