using System;
using Domino.CommonResource.Enums;
using Xunit;

namespace Domino.Tests.CommonResource
{
    public class EnumsTests
    {
        // One part writes a value under one name and another part reads it under the other: e.g. HttpContextExtensions
        // returns AuthorizationType.Full/Mini/Empty while the controllers and TokenProvider test Token/MiniToken/None,
        // the action logger writes ActionResultState.Success/Failure while the services read Successful/Failed.
        [Theory]
        [InlineData(typeof(AuthorizationType), "Full", "Token")]
        [InlineData(typeof(AuthorizationType), "TokenType", "Token")]
        [InlineData(typeof(AuthorizationType), "Mini", "MiniToken")]
        [InlineData(typeof(AuthorizationType), "MiniTokenType", "MiniToken")]
        [InlineData(typeof(AuthorizationType), "Empty", "None")]
        [InlineData(typeof(ActionResultState), "Success", "Successful")]
        [InlineData(typeof(ActionResultState), "Failure", "Failed")]
        [InlineData(typeof(ActionResultState), "Fail", "Failed")]
        [InlineData(typeof(CustomHttpStatusCodes), "PeriodClosed", "PeriodIsClosed")]
        public void NamesOfOneValueWrittenAndReadByDifferentPartsAreEqual(Type enumType, string written, string read)
        {
            // Enum.Parse gives equal values only when both names are declared with the same
            // underlying number, so renumbering one name alone fails here.
            Assert.Equal(Enum.Parse(enumType, read), Enum.Parse(enumType, written));
        }
    }
}
