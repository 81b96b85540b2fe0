/*
 * Filter for the user activity list by controllers, actions, users, dates, company, permissions
 * and Excel flag. FixDateSpan and FixTimeSpan shape the range and are meant to be called in that
 * order. The constructor creates the controller, action and user lists, but UserPermissions stays
 * null until it is set.
 */
using Domino.CommonResource.Enums;
using System;
using System.Collections.Generic;
using Domino.Utility.Extensions;

namespace Domino.ViewModels
{
    public class UserActionFilterModel:FilterModel
    {
        public UserActionFilterModel()
        {
            ControllerNames = new List<ControllerName>();
            ActionNames = new List<ActionName>();
            Users = new List<string>();
        }

        public List<ControllerName> ControllerNames { get; set; }
        public List<ActionName> ActionNames { get; set; }
        public List<string> Users { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool Recent { get; set; }
        public int CompanyId { get; set; }
        public bool ForExcel { get; set; }
        public List<PermissionType> UserPermissions { get; set; }

        public void FixDateSpan()
        {
            if (StartDate == null && EndDate == null)
            {
                // With both dates missing, EndDate is now and StartDate is day 1 of the month
                // given by the first two fields of ToPersianDate's output, converted back through
                // ToGeorgianDate.
                EndDate = DateTime.Now;
                var month = EndDate.Value.ToPersianDate().Split('/');
                string today = month[0]+"/"+month[1]+"/1";
                StartDate = today.ToGeorgianDate();
            }
            else if (StartDate != null && EndDate == null)
            {
                // A lone start gets an end 6 months later, cut back to now if that lies in the
                // future. For example, a start 2 months ago ends now.
                EndDate = StartDate.Value.AddMonths(6);
                if (EndDate.Value > DateTime.Now)
                {
                    EndDate = DateTime.Now;
                }
            }
            else if (StartDate == null)
            {
                // Whenever EndDate is known, a missing start, a start after the end, or a span
                // MonthBetween counts above 6 all become EndDate minus 6 months.
                StartDate = EndDate.Value.AddMonths(-6);
            }
            else if (StartDate.Value > EndDate)
                StartDate = EndDate.Value.AddMonths(-6);
            else if (StartDate.Value.MonthBetween(EndDate.Value) > 6)
                StartDate = EndDate.Value.AddMonths(-6);
        }
        public void FixTimeSpan()
        {
            // Calling this with either date null throws InvalidOperationException. Day granularity
            // comes from fixing the start at 00:00:00 and the end at 23:59:59.
            StartDate = new DateTime(StartDate.Value.Year, StartDate.Value.Month, StartDate.Value.Day, 0, 0, 0);
            EndDate = new DateTime(EndDate.Value.Year, EndDate.Value.Month, EndDate.Value.Day, 23, 59, 59);
        }
    }

}
