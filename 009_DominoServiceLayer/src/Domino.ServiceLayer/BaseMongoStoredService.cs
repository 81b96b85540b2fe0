/*
 * Keeps the Priority field of MongoDB documents in a consistent order. Each method loads every
 * document that matches a filter supplied by the caller into memory. It passes them to the
 * in-memory priority helpers of BaseService or to extension methods, then writes each returned
 * document's Priority back with one UpdateOne per document. Each update filter is the original
 * filter combined with an Id match. Changed documents are mapped with the injected AutoMapper
 * instance to the view type TN before they are returned, and every call re-reads the collection.
 */
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Domino.ServiceLayer
{
    public class BaseMongoStoredService:BaseService
    {

        /// <summary>
        /// Maps stored documents of type T to the returned view type TN, once per changed document
        /// in every method below.
        /// </summary>
        protected readonly IMapper _mapper;

        public BaseMongoStoredService(IMapper mapper)
        {
            _mapper = mapper;
        }

        /// <summary>
        /// Reorders the filtered set around the document with targetId according to direction, then
        /// saves and returns the documents that the extension reports as changed.
        /// </summary>
        protected virtual ResponseWithPriorityModel<TN> IncreaseOrDecreasePriority<T, TN>(IMongoCollection<T> collection,
         FilterDefinition<T> filterDefinition,
         string targetId,
         ChangePriorityDirection direction)
            where T : class, IPriorityHolder, IMongoModel 
            where TN : class, new()
        {
            var response = new ResponseWithPriorityModel<TN>();
            // The target is looked up in memory among the filtered documents, so a document with
            // this Id outside the filter counts as not found. Because ObjectId.Parse sits inside
            // the predicate, a malformed targetId throws only when the filtered set is non-empty;
            // an empty set falls through to RecordNotFound.
            var targetObjectDB = collection.Find(filterDefinition).ToList().AsQueryable().Where(x => x.Id == ObjectId.Parse(targetId)).FirstOrDefault();

            if (targetObjectDB == null)
            {
                // A missing target yields only this error, with no models and LastPriority left at
                // its default.
                response.Errors.Add(new ErrorMessage
                {
                    Code = ErrorCodes.RecordNotFound
                });

                return response;
            }

            // This is a second read of the same filter, so the target object above is a separate
            // instance from its counterpart in this list.
            var data2 = collection.Find(filterDefinition).ToList().AsQueryable();
            var result = targetObjectDB.IncreaseOrDecreasePriority(direction, data2);

            var filterBuilder = Builders<T>.Filter;

            foreach (var item in result)
            {
                var update = Builders<T>.Update
                    .Set(x => x.Priority, item.Priority);

                // Combining the Id match with the caller's filter keeps each write inside the
                // filtered set.
                var newFilterDefinition = filterDefinition & filterBuilder.Eq(x => x.Id, item.Id);

                collection.UpdateOne(newFilterDefinition, update);

                response.Models.Add(_mapper.Map<TN>(item));
            }

            // Computed from data2, the list loaded before the updates, with no re-read after the
            // UpdateOne calls.
            response.LastPriority = data2.GetLastPriority();

            return response;
        }

        /// <summary>
        /// Acts only when the BaseService helper reports targetPriority as repeated. Otherwise no
        /// records come back, nothing is written and an empty list is returned.
        /// </summary>
        protected virtual IEnumerable<TN> DecreasePriorityIfFoundRepetitivePriority<T, TN>(IMongoCollection<T> collection,
         FilterDefinition<T> filterDefinition,
         int targetPriority,
         int? recordsToReturn = null)
            where T : class, IPriorityHolder, IMongoModel
            where TN : class, new()
        {
            var records = collection.Find(filterDefinition).ToList().AsQueryable();
            var changedRecords = DecreasePriorityIfFoundRepetitive(records, targetPriority).ToList();

            var filterBuilder = Builders<T>.Filter;

            foreach (var item in changedRecords)
            {
                var update = Builders<T>.Update
                    .Set(x => x.Priority, item.Priority);

                collection.UpdateOne(filterDefinition & filterBuilder.Eq(x => x.Id, item.Id), update);
            }

            // The cap limits only the returned list, because all changed documents are already
            // written. Example: 7 changed with recordsToReturn 3 gives 7 updates and 3 mapped
            // results; null returns all 7.
            if (recordsToReturn != null)
                changedRecords = changedRecords.Take(recordsToReturn.Value).ToList();

            return _mapper.Map<List<TN>>(changedRecords);
        }

        /// <summary>
        /// Shifts the documents between oldPriority and newPriority. The document at oldPriority
        /// itself is not among the records selected by BaseService.ChangePriority, so it is not
        /// saved here.
        /// </summary>
        protected virtual IEnumerable<TN> ChangePriority<T, TN>(IMongoCollection<T> collection,
         FilterDefinition<T> filterDefinition,
         int oldPriority,
         int newPriority,
         int? recordsToReturn = null)
            where T : class, IPriorityHolder, IMongoModel
            where TN : class, new()
        {
            var records = collection.Find(filterDefinition).ToList().AsQueryable();
            var changedRecords = ChangePriority(records, oldPriority, newPriority).ToList();

            return SaveChangedPriorities<T, TN>(collection, filterDefinition, changedRecords, recordsToReturn);
        }

        /// <summary>
        /// Documents that the helper selects relative to the freed targetPriority get new
        /// priorities and are saved through SaveChangedPriorities.
        /// </summary>
        protected virtual IEnumerable<TN> IncreasePriorityAfterDelete<T, TN>(IMongoCollection<T> collection,
         FilterDefinition<T> filterDefinition,
         int targetPriority,
         int? recordsToReturn = null)
            where T : class, IPriorityHolder, IMongoModel
            where TN : class, new()
        {
            var records = collection.Find(filterDefinition).ToList().AsQueryable();
            var changedRecords = IncreasePriorityAfterDelete(records, targetPriority).ToList();

            return SaveChangedPriorities<T, TN>(collection, filterDefinition, changedRecords, recordsToReturn);
        }

        /// <summary>
        /// Shared write-back for ChangePriority and IncreasePriorityAfterDelete. It issues one
        /// UpdateOne per document that sets only Priority, then truncates the list if asked and
        /// maps it.
        /// </summary>
        private IEnumerable<TN> SaveChangedPriorities<T, TN>(IMongoCollection<T> collection,
         FilterDefinition<T> filterDefinition,
         List<T> changedRecords,
         int? recordsToReturn)
            where T : class, IPriorityHolder, IMongoModel
            where TN : class, new()
        {
            var filterBuilder = Builders<T>.Filter;

            foreach (var item in changedRecords)
            {
                var update = Builders<T>.Update
                    .Set(x => x.Priority, item.Priority);

                collection.UpdateOne(filterDefinition & filterBuilder.Eq(x => x.Id, item.Id), update);
            }

            if (recordsToReturn != null)
                changedRecords = changedRecords.Take(recordsToReturn.Value).ToList();

            return _mapper.Map<List<TN>>(changedRecords);
        }

    }
}
