/*
 * A setting key and its value, both as strings.
 */
namespace Domino.ViewModels
{
    public class SettingKeyValue
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

}
