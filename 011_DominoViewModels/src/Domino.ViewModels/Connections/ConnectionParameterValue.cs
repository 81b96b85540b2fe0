/*
 * Extends UploadFileModel with the name, key and untyped value of one connection parameter.
 */
namespace Domino.ViewModels
{
    public class ConnectionParameterValue : UploadFileModel
    {
        public ConnectionParameterValue()
        {
        }
        public string Name { get; set; }

        public string Key { get; set; }

        public object Value { get; set; }
    }
}
