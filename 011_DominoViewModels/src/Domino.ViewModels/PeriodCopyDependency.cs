/*
 * Describes one item offered in a period copy, with two lists of related ids. The constructor
 * starts both lists empty, so callers can add to them directly.
 */
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class PeriodCopyDependency
    {
        public PeriodCopyDependency()
        {
            CheckDependent = new List<int>();
            UncheckDependent = new List<int>();

        }
        public int Id { get; set; }
        public string Title { get; set; }
        public List<int> CheckDependent { get; set; }
        public List<int> UncheckDependent { get; set; }
        public string Code { get; set; }
    }
}
