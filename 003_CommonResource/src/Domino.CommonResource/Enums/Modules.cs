using System.ComponentModel;

namespace Domino.CommonResource.Enums
{
    // The modules of the application, by the names the messages show for them (ResourceManager, MessageResource.ModuleNames)
    public enum Modules
    {
        /// <summary>
        /// GetElementString(MessageResource.ModuleNames, "DynamicTable") returns this Description.
        /// </summary>
        [Description("جداول")]
        DynamicTable = 1
    }
}
