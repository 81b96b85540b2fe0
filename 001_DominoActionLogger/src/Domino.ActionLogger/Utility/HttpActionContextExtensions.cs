/*
 * Extensions on Web API executed-action contexts that an action logger uses to decide whether a
 * call succeeded, which user it concerned and which request values to record. The outcome comes
 * from the HTTP status and, for 200 responses, from error lists in a JSON body parsed as
 * CommonResponse objects. Form data merges two sources: values drawn from the bound request model
 * through ActionLogHelper, and a fixed set of top-level JSON keys read from the raw request body.
 * The user id comes from the response for the one-step login action and from the "model" action
 * argument for every other action.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http.Filters;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Newtonsoft.Json.Linq;

namespace Domino.ActionLogger.Utility
{
    public static class HttpActionContextExtensions
    {
        public static async Task<ActionResponseInfoModel> GetActionResponseInfo(this HttpActionExecutedContext context)
        {
            var responseInfo = new ActionResponseInfoModel();
            // A missing response is logged as status 500 and a failure, without reading any
            // content.
            if (context.Response == null)
            {
                responseInfo.StatusCode = 500;
                responseInfo.ActionResultState = ActionResultState.Failure;
                return responseInfo;
            }

            try
            {
                responseInfo.StatusCode = (int)context.Response.StatusCode;
                // Any status other than 200 is a failure with no body parsing, so errors and
                // warnings stay empty.
                if (context.Response.StatusCode != HttpStatusCode.OK)
                {
                    responseInfo.ActionResultState = ActionResultState.Failure;
                    return responseInfo;
                }


                var response = context.Response.Content == null
                    ? null
                    : await context.Response.Content.ReadAsStringAsync();
                if (context.Response.Content != null)
                {
                    try
                    {
                        // A body that is not valid JSON, or any exception while parsing or
                        // converting, lands in the catch below and counts as success.
                        var deserializeObject = JToken.Parse(response);
                        switch (deserializeObject.Type)
                        {
                            case JTokenType.Array:
                            {
                                // Only the first item with errors is used: its errors and warnings
                                // are copied, and the break leaves the loop. Example: items with
                                // errors [], [e1], [e2] give a failure listing only e1's
                                // description.
                                foreach (var item in deserializeObject.ToObject<List<CommonResponse>>())
                                {
                                    if (item.Errors.Any())
                                    {
                                        responseInfo.ActionResultState = ActionResultState.Failure;

                                        item.Errors.ForEach(a =>
                                        {
                                            responseInfo.Errors.Add(a.GetErrorCodeDescription());
                                        });

                                        item.Warnings.ForEach(a =>
                                        {
                                            responseInfo.Warnings.Add(a.GetErrorCodeDescription());
                                        });


                                        break;
                                    }
                                }

                                // If no item had errors, the state becomes Success whatever its
                                // starting value.
                                responseInfo.ActionResultState =
                                    responseInfo.ActionResultState == ActionResultState.Failure
                                        ? ActionResultState.Failure
                                        : ActionResultState.Success;

                                break;
                            }
                            case JTokenType.Object:
                            {
                                var item = deserializeObject.ToObject<CommonResponse>();
                                responseInfo.ActionResultState = item.Errors.Any()
                                    ? ActionResultState.Failure
                                    : ActionResultState.Success;

                                item.Errors.ForEach(a =>
                                {
                                    responseInfo.Errors.Add(a.GetErrorCodeDescription());
                                });

                                item.Warnings.ForEach(a =>
                                {
                                    responseInfo.Warnings.Add(a.GetErrorCodeDescription());
                                });
                                break;
                            }
                            // A JSON body that is neither an array nor an object, such as a bare
                            // string or number, counts as success.
                            default:

                                responseInfo.ActionResultState = ActionResultState.Success;
                                break;
                        }
                    }
                    catch
                    {
                        responseInfo.ActionResultState = ActionResultState.Success;
                        return responseInfo;
                    }
                }
                else
                {
                    responseInfo.ActionResultState = ActionResultState.Success;
                }

                return responseInfo;
            }
            catch
            {
                // Any other exception after the status is read also counts as success, keeping the
                // status code already set.
                responseInfo.ActionResultState = ActionResultState.Success;
                return responseInfo;
            }
        }




        /// <summary>
        /// These are the top-level request-body property names that GetFormData copies.
        /// List.Contains compares them case-sensitively, so "Id" or "ID" in the body is not picked
        /// up.
        /// </summary>
        private static List<string> _keywords = new List<string>() { "id", 
            "treeId",
            "nodeId" ,
            "code" ,
            "codes" ,
            "idList" ,
            "stateType" ,
            "adjustmentId" ,
            "mappingType" ,
            "balanceSheetId" ,
            "sourcePeriodName" ,
            "destinationPeriodName" ,
        };
        /// <summary>
        /// Values from the bound model are added first, so on a shared key such as "id" the model's
        /// value is kept and the body's value is dropped.
        /// </summary>
        public static Dictionary<string, string> GetFormData(this HttpActionExecutedContext actionExecutedContext)
        {
            var result = ExtractDataFromActionArguments(actionExecutedContext);
            var requestContentResult = ExtractDataFromRequestContent(actionExecutedContext);

            foreach (var pair in requestContentResult)
            {
                if (!result.ContainsKey(pair.Key))
                {
                    result.Add(pair.Key, pair.Value);
                }
            }

            return result;
        }
        public static string GetUserId(this HttpActionExecutedContext actionExecutedContext,
            ControllerName controllerName, ActionName actionName)
        {
            // The one-step login action reads the id from its response; every other action reads
            // it from the request model.
            if (controllerName == ControllerName.User && actionName == ActionName.OneStepLogin)
            {
                return GetUserIdFromResponse(actionExecutedContext);
            }

            return GetUserIdFromRequest(actionExecutedContext);
        }

        private static string GetUserIdFromRequest(this HttpActionExecutedContext actionExecutedContext)
        {
            // Returns an empty string when there is no "model" argument, when it is null, or when
            // its type matches none of the cases below.
            var result = string.Empty;
            var actionArguments = actionExecutedContext.GetActionArguments();
            if (actionArguments.ContainsKey("model"))
            {
                var value = actionArguments["model"];
                if (value != null)
                {
                    switch (value)
                    {
                        case UserViewModel uModel:
                            result = uModel.Id;
                            break;
                        case ResetPasswordModel resetModel:
                            result = resetModel.UserId;
                            break;
                        case IdNameHolderModel<string> idNameHolderModel:
                            result = idNameHolderModel.Id;
                            break;
                        case ChangeStateTypeModel changeStateTypeModel:

                            var requestModel = changeStateTypeModel;

                            // For a state change, the first id of an
                            // IdNameCollectionContainerModel<string> input is taken; an empty
                            // IdList gives null.
                            switch (requestModel?.InputData)
                            {
                                case IdNameCollectionContainerModel<string> model:
                                    result = model?.IdList.FirstOrDefault();
                                    break;
                            }

                            break;
                        case UserAccessUpdateModel accessModel:
                            result = accessModel.UserId;
                            break;
                    }
                }
            }

            return result;
        }

        private static string GetUserIdFromResponse(this HttpActionExecutedContext actionExecutedContext)
        {
            // Expects at least one model in the response, since First throws on an empty list.
            return actionExecutedContext.GetContextInfo<ResponseModel<UserViewModel>>().Models.First().Id;
        }

        private static Dictionary<string, string> ExtractDataFromActionArguments(
            this HttpActionExecutedContext actionExecutedContext)
        {
            return ActionLogHelper.GetFormData(actionExecutedContext.ReadModelFromRequestBody());
        }

        private static Dictionary<string, string> ExtractDataFromRequestContent(
            this HttpActionExecutedContext actionExecutedContext)
        {
            var result = new Dictionary<string, string>();
            var content = actionExecutedContext.ReadRequestContent();
            if (!string.IsNullOrWhiteSpace(content))
            {
                JObject jObject;
                try
                {
                    // Anything that is not a JSON object, such as an array or malformed text,
                    // leaves the result empty.
                    jObject = JObject.Parse(content);
                }
                catch
                {
                    return result;
                }
                // Only direct properties of the root object are checked. A nested object or array
                // value is stored as its JSON text through ToString.
                foreach (var jProperty in jObject.Children<JProperty>().Where(a=>_keywords.Contains(a.Name)))
                {
                    var value1 = jProperty.Name;
                    var value = jProperty.Value;
                    if (value != null)
                    {
                        result.Add(value1, value.ToString());
                    }
                }
            }

            return result;
        }
    }
}
