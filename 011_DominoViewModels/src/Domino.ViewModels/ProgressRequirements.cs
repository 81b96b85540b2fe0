/*
 * Progress report for a user, giving percent, increment, remaining seconds, error, stop flag and
 * per-document calculation states.
 */
using Domino.CommonResource;
using System.Collections.Generic;

namespace Domino.ViewModels
{
  public class ProgressRequirements
  {
    /// <summary>
    /// CalculationStates starts empty, so states can be added directly.
    /// </summary>
    public ProgressRequirements()
    {
      CalculationStates = new List<DynamicDocumentCalculationState>();
    }

    public string UserId { get; set; }

    public int IncrementValue { get; set; }

    public int Percent { get; set; }

    public long RemainingSeconds { get; set; }

    public ErrorMessage Error { get; set; }

    public bool EndStop { get; set; }

    public List<DynamicDocumentCalculationState> CalculationStates { get; set; }
  }
}
