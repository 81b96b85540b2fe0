/*
 * Keeps a dense 1..n "Priority" ordering on SQL-backed entity collections and resolves display
 * names for a fixed set of controllers. Each priority operation edits tracked entities, flags them
 * through the unit of work with MarkAsChanged, commits, and maps the affected records to a
 * view-model type with AutoMapper. The async variants commit inside GetRelatedRecordsAsync, which
 * then re-reads the collection ordered by priority and returns at most recordsToReturn mapped
 * models. The ResetPriorities overloads return the ids of renumbered records instead of models.
 */
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public abstract class BaseSqlStoredService : BaseService
    {
        /// <summary>
        /// Maps entities to the TN view-model types returned by every priority method.
        /// </summary>
        protected readonly IMapper _mapper;
        /// <summary>
        /// Shared unit of work: every priority method flags edited entities through it, and the
        /// methods that save changes call Commit or CommitAsync on it.
        /// </summary>
        protected readonly IUnitOfWork _uow;

        protected BaseSqlStoredService(IUnitOfWork uow, IMapper mapper)
        {
            _uow = uow;
            _mapper = mapper;
        }

        /// <summary>
        /// Overridable lookup of an entity's name by id, delegated to the unit of work.
        /// </summary>
        protected virtual string GetEntityName<T>(int id) where T : class, IIntegralIdHolder => _uow.GetEntityName<T>(id);

        /// <summary>
        /// Looks up a name only for the nine listed controllers and returns string.Empty for any
        /// other value, so callers get an empty name rather than an error.
        /// </summary>
        protected string GetEntityName<T>(int id, ControllerName controllerName) where T : class, IIntegralIdHolder
        {
            switch (controllerName)
            {
                case ControllerName.Bank:
                case ControllerName.Company:
                case ControllerName.ContentType:
                case ControllerName.Vehicle:
                case ControllerName.CustomerFee:
                case ControllerName.VehicleBrand:
                case ControllerName.VehicleModel:
                case ControllerName.Person:
                case ControllerName.Segment:
                    return GetEntityName<T>(id);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Writes the name from GetEntityName into the holder, so for unlisted controllers the Name
        /// is set to string.Empty.
        /// </summary>
        protected void FillEntityName<T>(INameHolder nameHolder, int targetId, ControllerName controllerName) where T : class, IIntegralIdHolder => nameHolder.Name = GetEntityName<T>(targetId, controllerName);

        protected virtual ResponseWithPriorityModel<TN> IncreaseOrDecreasePriority<T, TN>(IQueryable<T> collection, int targetId, ChangePriorityDirection direction)
            where T : class, IPriorityHolder, IIntegralIdHolder, ISqlEntity
            where TN : class, new()
        {
            var response = new ResponseWithPriorityModel<TN>();

            // A missing id produces a RecordNotFound error with no models, and nothing is
            // committed.
            var targetEntity = collection.FirstOrDefault(x => x.Id == targetId);
            if (targetEntity is null)
            {
                response.Errors.Add(new ErrorMessage { Code = ErrorCodes.RecordNotFound });
                return response;
            }

            // The extension returns the records whose priority it changed, and each of them is
            // flagged and mapped into the response.
            var result = targetEntity.IncreaseOrDecreasePriority(direction, collection);
            foreach (var record in result)
            {
                _uow.MarkAsChanged(record);
                response.Models.Add(_mapper.Map<TN>(record));
            }

            _uow.Commit();
            // Read after the commit, so LastPriority reflects the saved state.
            response.LastPriority = collection.GetLastPriority();
            return response;
        }

        protected virtual IEnumerable<TN> DecreasePriorityIfFoundRepetitivePriority<T, TN>(IQueryable<T> collection, int targetPriority, int? recordsToReturn = null) where T : class, IPriorityHolder, ISqlEntity where TN : class, new()
        {
            // Unlike its siblings, this method flags records but does not commit, so saving is
            // left to the caller.
            var changedRecords = DecreasePriorityIfFoundRepetitive(collection, targetPriority).ToList();
            changedRecords.ForEach(record => _uow.MarkAsChanged(record));

            // Trimming happens after all changed records are flagged, so recordsToReturn limits
            // only the returned list, not the update.
            if (recordsToReturn != null)
                changedRecords = changedRecords.Take(recordsToReturn.Value).ToList();

            return _mapper.Map<List<TN>>(changedRecords);
        }

        protected virtual IEnumerable<TN> ChangePriority<T, TN>(IQueryable<T> collection, int oldPriority, int newPriority, int? recordsToReturn = null) where T : class, IPriorityHolder, ISqlEntity where TN : class, new()
        {
            // The commit runs before trimming, so every changed record is saved even when only the
            // first few are returned.
            var changedRecords = ChangePriority(collection, oldPriority, newPriority).ToList();
            changedRecords.ForEach(record => _uow.MarkAsChanged(record));
            _uow.Commit();

            if (recordsToReturn != null)
                changedRecords = changedRecords.Take(recordsToReturn.Value).ToList();

            return _mapper.Map<List<TN>>(changedRecords);
        }

        protected virtual IEnumerable<TN> IncreasePriorityAfterDelete<T, TN>(IQueryable<T> collection, int targetPriority, int? recordsToReturn = null) where T : class, IPriorityHolder, ISqlEntity where TN : class, new()
        {
            var changedRecords = IncreasePriorityAfterDelete(collection, targetPriority).ToList();
            changedRecords.ForEach(record => _uow.MarkAsChanged(record));
            _uow.Commit();

            if (recordsToReturn != null)
                changedRecords = changedRecords.Take(recordsToReturn.Value).ToList();

            return _mapper.Map<List<TN>>(changedRecords);
        }

        protected virtual async Task<IEnumerable<TN>> DecreasePriorityIfFoundRepetitivePriorityAsync<T, TN>(IQueryable<T> collection, int targetPriority, int? recordsToReturn = null) where T : class, IPriorityHolder, ISqlEntity where TN : class, new()
        {
            // A target beyond the current last priority falls back to 0, so every record matches
            // the filter below.
            var lastPriority = await collection.GetLastPriorityAsync();
            if (targetPriority > lastPriority)
                targetPriority = 0;

            // Opens a slot at targetPriority by shifting everything at or above it up by one, e.g.
            // priorities 1,2,3 with target 2 become 1,3,4.
            var targetRecords = collection.Where(x => x.Priority >= targetPriority).ToList();
            targetRecords.ForEach(i =>
            {
                _uow.MarkAsChanged(i);
                i.Priority++;
            });
                        // In the fallback case, one of the shifted records is moved to
                        // lastPriority + 1.
                        if(targetPriority == 0 && targetRecords.Any())
            {
                var lastRecord = targetRecords.FirstOrDefault();
                lastRecord.Priority = lastPriority + 1;
                _uow.MarkAsChanged(lastRecord);
            }

            return await GetRelatedRecordsAsync<T, TN>(collection, recordsToReturn);
        }

        protected virtual async Task<IEnumerable<TN>> IncreasePriorityAfterDeleteAsync<T, TN>(IQueryable<T> collection, int deletedPriority, int? recordsToReturn = null) where T : class, IPriorityHolder, ISqlEntity where TN : class, new()
        {
            // Closes the gap left by a deletion, e.g. deleting priority 2 from 1,2,3,4 turns 3,4
            // into 2,3.
            var targetRecords = collection.Where(x => x.Priority > deletedPriority).ToList();

            targetRecords.ForEach(x =>
           {
               _uow.MarkAsChanged(x);
               x.Priority--;
           });
            return await GetRelatedRecordsAsync<T, TN>(collection, recordsToReturn);
        }

        protected async Task<IEnumerable<TN>> ChangePriorityAsync<T, TN>(IQueryable<T> collection, int oldPriority, int newPriority, int? recordsToReturn = null) where T : class, IPriorityHolder, ISqlEntity, IIntegralIdHolder where TN : class
        {
            // Id 0 means no record holds oldPriority; in that case, or when the priorities are
            // equal, nothing changes and the current list is still returned.
            var entityId = collection.Where(x => x.Priority == oldPriority).Select(x => x.Id).FirstOrDefault();
            if (entityId > 0 && oldPriority != newPriority)
            {
                // Moving up (to a smaller number), records in [newPriority, oldPriority) shift
                // down a place by gaining 1; neither range contains oldPriority, so the moved
                // record is never shifted.
                var targetRecords = collection.Where(x => x.Priority >= newPriority && x.Priority < oldPriority);
                if (oldPriority < newPriority)
                    targetRecords = collection.Where(x => x.Priority > oldPriority && x.Priority <= newPriority);

                targetRecords.ToList().ForEach(x =>
                {
                    _uow.MarkAsChanged(x);

                    if (oldPriority < newPriority)
                        x.Priority--;
                    else x.Priority++;
                });
                // Looked up by id rather than by priority, because a shifted record may now share
                // the old value.
                var movedRecord = collection.First(x => x.Id == entityId);
                movedRecord.Priority = newPriority;
                _uow.MarkAsChanged(movedRecord);
            }

           return await GetRelatedRecordsAsync<T, TN>(collection, recordsToReturn);
        }

        protected async Task<IEnumerable<TN>> GetRelatedRecordsAsync<T, TN>(IQueryable<T> collection, int? recordsToReturn) where T : class, IPriorityHolder, ISqlEntity where TN : class
        {
            // Commits first so the ordered query below reads the saved priorities.
            await _uow.CommitAsync();

            // Results are always ordered by priority, and Take returns the lowest numbers first.
            IQueryable<T> records = collection.OrderBy(x => x.Priority);
            if (recordsToReturn != null)
                records = records.Take(recordsToReturn.Value);

            return _mapper.Map<List<TN>>(await records.ToListAsync());
        }

        protected virtual IEnumerable<int> ResetPriorities<T>(IQueryable<T> collection, int? recordsToReturn) where T : class, IPriorityHolder, ISqlEntity, IIntegralIdHolder
        {
            var result = ResetPriorities(collection).ToList();

            // Skips the commit when every priority was already correct.
            if (result.Any())
                _uow.Commit();

            if (recordsToReturn is null)
                return result;

            // Returns ids of renumbered records, not models, capped at recordsToReturn.
            return result.Take(recordsToReturn.Value);
        }

        protected virtual async Task<IEnumerable<int>> ResetPrioritiesAsync<T>(IQueryable<T> collection, int? recordsToReturn = null) where T : class, IPriorityHolder, ISqlEntity, IIntegralIdHolder
        {
            var result = ResetPriorities(collection).ToList();

            if (result.Any())
                await _uow.CommitAsync();

            if (recordsToReturn is null)
                return result;

            return result.Take(recordsToReturn.Value);
        }
        /// <summary>
        /// Renumbers the collection to 1..n in the current priority order and returns the ids whose
        /// value changed. For example, priorities 1,3,7 become 1,2,3 and the ids of the second and
        /// third records are returned. This overload only flags records; committing is left to the
        /// callers.
        /// </summary>
        protected IEnumerable<int> ResetPriorities<T>(IQueryable<T> collection) where T : class, IPriorityHolder, ISqlEntity, IIntegralIdHolder
        {
            var records = collection.OrderBy(x => x.Priority).ToList();
            var result = new List<int>();
            for (int i = 0; i < records.Count; i++)
            {

                var correctPriority = i + 1;
                if (records[i].Priority != correctPriority)
                {
                    result.Add(records[i].Id);
                }
                records[i].Priority = i + 1;
                // Every record is flagged, including those whose priority was already correct.
                _uow.MarkAsChanged(records[i]);
            }

            return result;
        }
    }
}
