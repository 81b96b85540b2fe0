/*
 * One page of form data rows together with the form's field definitions.
 */
namespace Domino.ViewModels
{
    using System.Collections.Generic;
    public class FormDataPageModel : PageModel<FormDataRowViewModel>
    {
        public List<FormFieldViewModel> Fields { get; set; }
    }
}
