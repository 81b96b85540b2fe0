/*
 * Tracks the state of the log store in pairs of current and last-reported values: capacity
 * percentage and check time, and exception type, time and details. It also carries an optional
 * administrative message with its description and time.
 */
using Domino.CommonResource.Enums;
using Newtonsoft.Json;
using System;

namespace Domino.ViewModels
{
    public class AdministrativeLogModel
    {
        public int Id { get; set; }

        /// <summary>
        /// These short JsonProperty keys are the serialized names. Renaming one means JSON written
        /// under the old key no longer binds to this property.
        /// </summary>
        [JsonProperty("ulcp")]
        public double UsedLogCapacityPercentage { get; set; }

        [JsonProperty("clcdt")]
        public DateTime CheckLogCapacityDateTime { get; set; }

        [JsonProperty("lrlcp")]
        public double LastReportedLogCapacityPercentage { get; set; }

        [JsonProperty("let")]
        public ExceptionType? LogExceptionType { get; set; }

        [JsonProperty("ledt")]
        public DateTime? LogExceptionDateTime { get; set; }

        [JsonProperty("lem")]
        public string LogExceptionMessage { get; set; }

        [JsonProperty("lest")]
        public string LogExceptionStackTrace { get; set; }

        [JsonProperty("lrlet")]
        public ExceptionType? LastReportedLogExceptionType { get; set; }

        [JsonProperty("lrledt")]
        public DateTime? LastReportedLogExceptionDateTime { get; set; }
        /// <summary>
        /// The message fields have no JsonProperty attribute, so they serialize under their own
        /// property names. The message enum and its time are nullable and may stay empty.
        /// </summary>
        public AdministrativeMessage? Message { get; set; }  
        public string MessageDescription { get; set; }
        public DateTime? MessageDateTime { get; set; }


    }
}
