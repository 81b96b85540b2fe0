using System.ComponentModel;

namespace Domino.CommonResource.Enums
{
    public enum NodeMappingErrorType
    {
        [Description("کد حساب متناظر در درختواره مقصد موجود نمی باشد")]
        NodeNotFound = 1,
        [Description("کد حساب متناظر در درخت مقصد مربوط به یک شاخه بوده و امکان انجام نگاشت روی آن وجود ندارد")]
        NodeIsBranch
    }
}
