/*
 * String-valued module output that also records a ModuleOutputType.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels
{
    public class DynamicTableModuleOutput: ModuleOutput< string >
    {
        public ModuleOutputType OutputType { get; set; }
    }
}
