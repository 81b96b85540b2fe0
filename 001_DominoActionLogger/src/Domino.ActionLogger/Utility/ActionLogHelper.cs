/*
 * Turns a request model into a small dictionary of labelled values for an action log, keyed by
 * report column names. A model that implements IObjectReceiver is judged by its InputData; any
 * other model is judged by itself. A null model, or one that matches no holder interface, yields
 * an empty dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Contracts;

namespace Domino.ActionLogger.Utility
{
    public static class ActionLogHelper
    {
        public static Dictionary<string, string> GetFormData(object model)
        {
            var result = new Dictionary<string, string>();
            if (model is IObjectReceiver receiver)
            {
                if (receiver.InputData!=null)
                {
                    // A switch takes only the first matching case, so a name wins over a title
                    // when InputData has both.
                    switch (receiver.InputData)
                    {
                        case INameHolder nameHolder:
                            if (!string.IsNullOrWhiteSpace(nameHolder.Name))
                            {
                                result.Add(ReportColumnFaNames.ActionTarget, nameHolder.Name);
                            }
                            break;
                        case ITitleHolder titleHolder:
                            if (!string.IsNullOrWhiteSpace(titleHolder.Title))
                            {
                                result.Add(ReportColumnFaNames.ActionTarget, titleHolder.Title);
                            }
                            break;
                    }
                    // The name list is joined with " , ", so ["a", "b"] becomes "a , b".
                    if (receiver.InputData is INameListHolder nameListHolder && nameListHolder.NameList != null &&  nameListHolder.NameList.Any() )
                    {
                        result.Add(ReportColumnFaNames.ActionTarget,
                            string.Join(" , ", nameListHolder.NameList));
                    }
                }
            }
            else
            {
                // Only this branch records user names and ids; for an IObjectReceiver they are
                // never added.
                switch (model)
                {
                    case INameHolder nameHolder:
                        if (!string.IsNullOrWhiteSpace(nameHolder.Name))
                        {
                            result.Add(ReportColumnFaNames.ActionTarget, nameHolder.Name);
                        }
                       
                        break;
                    case ITitleHolder titleHolder:
                        if (!string.IsNullOrWhiteSpace(titleHolder.Title))
                        {
                            result.Add(ReportColumnFaNames.ActionTarget, titleHolder.Title);
                        }

                        break;
                    // This case is reached only when the model is neither an INameHolder nor an
                    // ITitleHolder. The user name is stored under its own UserName key.
                    case IUserNameHolder userNameHolder:
                        if (!string.IsNullOrWhiteSpace(userNameHolder.UserName))
                        {
                            result.Add(ReportColumnFaNames.UserName, userNameHolder.UserName);
                        }

                        break;
                   
                }

                if (model is INameListHolder nameListHolder && nameListHolder.NameList != null && nameListHolder.NameList.Any())
                {
                    result.Add(ReportColumnFaNames.ActionTarget, string.Join(" , ", nameListHolder.NameList));
                }

                // An id of 0 is treated as absent. Any other id is stored under the key "id",
                // which is also one of the JSON keywords in HttpActionContextExtensions, where
                // this model value takes precedence.
                if (model is IIdHolder<int> idHolder && idHolder.Id != 0)
                {
                    result.Add("Id".ToLower(), $"{idHolder.Id}"
                    );
                }
            }
            return result;
        }
    }
}
