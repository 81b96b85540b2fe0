using System;
using System.ComponentModel;
using System.Reflection;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;

namespace Domino.CommonResource
{
    // The sets of texts the ResourceManager reads
    public enum MessageResource
    {
        // messages of the error codes (ErrorCodes)
        Errors = 1,
        // names of the modules (Modules)
        ModuleNames = 2
    }

    public static class ResourceManager
    {
        // The text of an element (a code of ErrorCodes or a member of Modules) in a set: its Description, or the key itself
        public static string GetElementString(MessageResource resource, string key)
        {
            // Any set other than Errors is looked up in Modules.
            var holder = resource == MessageResource.Errors ? typeof(ErrorCodes) : typeof(Modules);
            // The name match is case-sensitive, so "dynamictable" finds nothing and comes back
            // unchanged. A null key makes GetField throw.
            var field = holder.GetField(key, BindingFlags.Public | BindingFlags.Static);
            var description = field == null ? null : Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
            return description?.Description ?? key;
        }
    }
}
