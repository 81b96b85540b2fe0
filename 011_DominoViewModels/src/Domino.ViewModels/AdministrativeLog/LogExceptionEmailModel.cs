/*
 * Values for an email about a log exception: a name, the ExceptionType, when it occurred and a
 * description. Unlike in AdministrativeLogModel, the type and time here are not nullable.
 */
using Domino.CommonResource.Enums;
using System;

namespace Domino.ViewModels
{
    public class LogExceptionEmailModel
    {
        public string Name { get; set; }
        public ExceptionType ExceptionType { get; set; }
        public DateTime DateTime { get; set; }
        public string Description { get; set; }
    }
}
