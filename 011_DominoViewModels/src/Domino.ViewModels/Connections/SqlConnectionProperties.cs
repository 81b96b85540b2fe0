/*
 * SQL connection settings, checked by SqlConnectionPropertiesValidator: connection string, query
 * text and named parameters.
 */
using Domino.CommonResource.Contracts;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    [Validator(typeof(SqlConnectionPropertiesValidator))]
    public class SqlConnectionProperties : IConnectionProperties
    {
        public string ConnectionString { get; set; }

        public string Query { get; set; }

        public List<SqlConnectionParameter> Parameters { get; set; }
    }
}
