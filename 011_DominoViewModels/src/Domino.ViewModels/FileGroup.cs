/*
 * Named file group with an order and file type, usable as a form parameter.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class FileGroup : IFormParameter
    {
        public int Order { get; set; }
        public string Name { get; set; }
        public FileType FileType { get; set; }
    }
}
