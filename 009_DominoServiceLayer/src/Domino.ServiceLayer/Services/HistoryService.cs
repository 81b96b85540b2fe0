using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using System;
using System.Data.Entity;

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
    }
}
