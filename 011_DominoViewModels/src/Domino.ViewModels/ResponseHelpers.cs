/*
 * Response envelopes: CommonResponse carries errors, warnings, a token and an Aft string, and the
 * paged, list and single-model responses extend it. Constructors create empty lists, so callers
 * can add to them directly.
 */
using System;
using System.Collections.Generic;
using Domino.CommonResource.Contracts;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class CommonResponse : ITokenHolder
    {
        public CommonResponse()
        {
            Errors = new List<ErrorMessage>();
            Warnings = new List<ErrorMessage>();
        }
        public List<ErrorMessage> Errors { get; set; }
        public List<ErrorMessage> Warnings { get; set; }
        /// <summary>
        /// The token is serialized under the short name tvm.
        /// </summary>
        [JsonProperty("tvm")]
        public TokenViewModel Token { get; set; }
        public string Aft { get; set; }
    }
    public class LockStateModel : ILockByUserInfo, ILockableEntity
    {
        public int Id { get; set; }
        /// <summary>
        /// Locked is serialized under the JSON name editable, and LockTime is never serialized.
        /// </summary>
        [JsonProperty("editable")]
        public bool Locked { get; set; }
        [JsonIgnore]
        public DateTime? LockTime { get; set; }

        public string LockedByUserId { get; set; }
        public string LockedBy { get; set; }
    }
    public class PageModel<T> : CommonResponse where T : class
    {
        public PageModel()
        {
            List = new List<T>();
            GroupList = new List<Group<T>>();
        }
        /// <summary>
        /// Set separately from List, so it need not equal List.Count.
        /// </summary>
        public int Total { get; set; }
        public List<T> List { get; set; }
        public List<Group<T>> GroupList { get; set; }
    }
    public class PageWithPriorityModel<T> : PageModel<T> where T : class
    {
        public int LastPriority { get; set; }
    }
    public class ResponseModel<T> : CommonResponse
    {
        public ResponseModel()
        {
            Models = new List<T>();
        }
        public List<T> Models { get; set; }
    }
    public class ResponseWithPriorityModel<T> : ResponseModel<T>
    {
        public int LastPriority { get; set; }
    }
    public class ReturnModel<T> : CommonResponse
    {
        /// <summary>
        /// The base constructor runs first, so Warnings is already set and Errors is replaced with
        /// another empty list.
        /// </summary>
        public ReturnModel()
        {
            Errors = new List<ErrorMessage>();
        }
        public T Model { get; set; }
    }
}
