/*
 * Response wrapper for dynamic documents that also carries LastPriority.
 */
namespace Domino.ViewModels
{
  public class DynamicDocumentResponse : ResponseModel<DynamicDocumentViewModel>
  {
    public int LastPriority { get; set; }
  }
}
