/*
 * Checks, case by case, which key/value pairs ActionLogHelper.GetFormData takes from a model
 * according to the holder interfaces the model implements. Each nested class implements one or two
 * of those interfaces. Each pair is flattened into its key and then its value, so every case
 * compares against a single string array, in order.
 */
using System.Collections.Generic;
using Domino.ActionLogger.Utility;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Xunit;

namespace Domino.Tests.ActionLogger
{
    public class ActionLogHelperTests
    {
        public class Named : INameHolder, IIdHolder<int>
        {
            public string Name { get; set; }
            public int Id { get; set; }
        }

        public class Titled : ITitleHolder
        {
            public string Title { get; set; }
        }

        public class Account : IUserNameHolder
        {
            public string UserName { get; set; }
        }

        public class Names : INameListHolder
        {
            public List<string> NameList { get; set; }
        }

        public class Receiver : IObjectReceiver
        {
            public ControllerName ControllerName { get; set; }
            public object InputData { get; set; }
        }

        /// <summary>
        /// A blank name with Id 0 yields no pairs at all. A Receiver is read through its InputData:
        /// inside it, a Named gives only its name, without the id pair it gives on its own, and an
        /// Account gives nothing.
        /// </summary>
        public static IEnumerable<object[]> Models => new[]
        {
            new object[] { new Named { Name = "Cash", Id = 7 }, new[] { ReportColumnFaNames.ActionTarget, "Cash", "id", "7" } },
            new object[] { new Named { Name = " ", Id = 0 }, new string[0] },
            new object[] { new Titled { Title = "Q1" }, new[] { ReportColumnFaNames.ActionTarget, "Q1" } },
            new object[] { new Account { UserName = "ali" }, new[] { ReportColumnFaNames.UserName, "ali" } },
            new object[] { new Names { NameList = new List<string> { "a", "b" } }, new[] { ReportColumnFaNames.ActionTarget, "a , b" } },
            new object[] { new Receiver { InputData = new Titled { Title = "Q2" } }, new[] { ReportColumnFaNames.ActionTarget, "Q2" } },
            new object[] { new Receiver { InputData = new Named { Name = "Bank", Id = 3 } }, new[] { ReportColumnFaNames.ActionTarget, "Bank" } },
            new object[] { new Receiver { InputData = new Account { UserName = "ali" } }, new string[0] },
        };

        [Theory]
        [MemberData(nameof(Models))]
        public void FormDataNamesTheTargetOfTheAction(object model, string[] expected)
        {
            var formData = ActionLogHelper.GetFormData(model);

            var pairs = new List<string>();
            // Flattening keeps the order in which GetFormData yields the pairs, so their order is
            // checked as well.
            foreach (var pair in formData)
            {
                pairs.Add(pair.Key);
                pairs.Add(pair.Value);
            }
            Assert.Equal(expected, pairs);
        }
    }
}
