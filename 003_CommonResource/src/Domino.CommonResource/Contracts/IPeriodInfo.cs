/*
 * Period summary: state, submit state, closed and archived flags, a non-nullable end time, and an
 * integer ReferencePeriod.
 */
using System;
using Domino.CommonResource.Enums;

namespace Domino.CommonResource.Contracts
{
    public interface IPeriodInfo
    {
        int Id { get; set; }
        string Title { get; set; }
        StateType StateType { get; set; }
        SubmitState SubmitState { get; set; }
        bool Closed { get; set; }
        bool Archived {get; set; }
        DateTime TimeEnd { get; set; }
        int ReferencePeriod { get; set; }
    }
}
