/*
 * Filter for the online user list that adds a company id and a Users list of
 * CommonSelectItem<DateTime> entries. The constructor creates Users empty, so callers can add to
 * it directly.
 */
using Domino.CommonResource.Enums;
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace Domino.ViewModels
{
    public class OnlineUserFilterModel: FilterModel
    {
        public OnlineUserFilterModel()
        {
            Users =new List<CommonSelectItem<DateTime>>();
        }
        public int CompanyId { get; set; }
        public List<CommonSelectItem<DateTime>> Users { get; set; }
    }

}
