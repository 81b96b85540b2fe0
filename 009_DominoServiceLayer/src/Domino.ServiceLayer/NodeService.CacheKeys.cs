/*
 * Builds the per-period cache key strings for nodes, active formulas, the calculation graph and
 * the two worksheets. Each key is a distinct fixed prefix plus the period id, so period 12 gives
 * "NodesOfPeriod_12", and keys of different kinds or periods never coincide.
 */
namespace Domino.ServiceLayer
{
    /// <summary>
    /// کلیدهای حافظه نهان (cache) گره ها، فرمول ها و کاربرگ های هر دوره
    /// </summary>
    public partial class NodeService
    {
        private static string NodesOfPeriodKey(int periodId)
        {
            return $"NodesOfPeriod_{periodId}";
        }

        private static string ActiveNodeFormulasOfPeriodKey(int periodId)
        {
            return $"ActiveNodeFormulasOfPeriod_{periodId}";
        }

        private static string CalculationGraphKey(int periodId)
        {
            return $"CalculationGraph_{periodId}";
        }

        private static string TrialBalanceWorksheetOfPeriodKey(int periodId)
        {
            return $"TrialBalanceWorksheetOfPeriod_{periodId}";
        }

        private static string AdjustmentsWorksheetOfPeriodKey(int periodId)
        {
            return $"AdjustmentsWorksheetOfPeriod_{periodId}";
        }
    }
}
