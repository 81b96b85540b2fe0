/*
 * Records operation history entries and reads back one period's history. Create maps the add
 * model, stamps local time and adds the entity to the set; nothing here saves it. GetPeriodHistory
 * loads the period's entries newest first, fetches their creators in one query, then attaches
 * names in memory and splits the results by state.
 */
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using System;
using System.Data.Entity;
using System.Linq;

namespace Domino.ServiceLayer 
{
    public class HistoryService : IHistoryService
    {
        private readonly DataLayer.Contracts.IUnitOfWork _uow;
        private readonly IMapper _mapper;
        private readonly IDbSet<DomainClasses.User> _users;
        private readonly IDbSet<DomainClasses.OperationHistory> _histories;

        public HistoryService(DataLayer.Contracts.IUnitOfWork uow, IMapper mapper)
        {
            _uow = uow;
            _mapper = mapper;
            _users = _uow.Set<DomainClasses.User>();
            _histories = _uow.Set<DomainClasses.OperationHistory>();
        }
        public void Create(HistoryAddModel model)
        {
            var history = _mapper.Map<DomainClasses.OperationHistory>(model);
            history.TimeCreated = DateTime.Now;
            _histories.Add(history);
        }

        public PeriodHistoryListModel GetPeriodHistory(int periodId)
        {
            var histories = _histories.Where(h => h.TableName == TableName.Period && h.RecordId == periodId)
                .OrderByDescending(h => h.TimeCreated).ToList();
            var userIds = histories.Select(h => h.CreatedByUserId).Distinct().ToList();
            // The distinct id list becomes a single query, not one lookup per entry.
            var users = _users.Where(u => userIds.Contains(u.Id)).ToList();

            var models = histories.Select(h =>
            {
                var model = _mapper.Map<PeriodHistoryModel>(h);
                var user = users.FirstOrDefault(u => u.Id == h.CreatedByUserId);
                // If a creator id matches no loaded user, both name fields stay null.
                model.UserName = user?.UserName;
                model.UserFullName = user?.FullName;
                return model;
            }).ToList();

            // An entry with both Closed and SubmitState set lands in both lists; one with neither
            // appears in none.
            return new PeriodHistoryListModel
            {
                ClosingHistory = models.Where(m => m.Closed.HasValue).ToList(),
                SubmitHistory = models.Where(m => m.SubmitState.HasValue).ToList()
            };
        }
    }
}
