/*
 * Defines an attribute for fields that ties each marked field to one ActionName value, set by
 * name.
 */
using Domino.CommonResource.Enums;
using System;

namespace Domino.CommonResource.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SettingActionAttribute : Attribute
    {
        public SettingActionAttribute()
        {
        }
        public ActionName ActionName { get; set; }
    }
}
