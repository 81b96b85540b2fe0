/*
 * Working state for one recalculation run. It holds flags that choose which steps run, the keys
 * modified before and after, and formulas and string-pair edges to add or delete. It also holds
 * calculation steps before and after grouped under integer keys, per-tree update models, and the
 * period, company and user the run is for. The constructor gives every collection an empty
 * instance, and ClearObject resets the object for reuse.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class RecalculationModel
    {
        public RecalculationModel()
        {
            InitialModifiedKeys = new List<string>();
            FinalModifiedKeys = new List<string>();
            FormulasToAdd = new List<NodeFormulaModel>();
            FormulasToDelete = new List<NodeFormulaModel>();
            EdgesToAdd = new List<KeyValuePair<string, string>>();
            EdgesToDelete = new List<KeyValuePair<string, string>>();
            CalculationStepsBefore = new Dictionary<int, List<NodeFormulaModel>>();
            CalculationStepsAfter = new Dictionary<int, List<NodeFormulaModel>>();
            AdjustmentIdList = new List<int>();
            UnsavedNodes = new List<NodeViewModel>();
            TreeRecalculationModels = new List<TreeRecalculationModel>();
        }

        public bool ShouldCheckForLoop { get; set; }

        public bool ShouldUpdateGraph { get; set; }

        public bool ShouldCalculateVariance { get; set; }

        public bool ShouldCalculateBalance { get; set; }

        /// <summary>
        /// On deleting a node we need to store the calculation order which was present
        /// before so that in case of failure, we can reset.
        /// </summary>
        public bool ShouldGetCalculationStepBefore { get; set; }

        public List<string> InitialModifiedKeys { get; set; }
        
        public List<string> FinalModifiedKeys { get; set; }

        public List<NodeFormulaModel> FormulasToDelete { get; set; }

        public List<NodeFormulaModel> FormulasToAdd { get; set; }

        public List<KeyValuePair<string, string>> EdgesToDelete { get; set; }

        public List<KeyValuePair<string, string>> EdgesToAdd { get; set; }

        public Dictionary<int, List<NodeFormulaModel>> CalculationStepsBefore { get; set; }

        public Dictionary<int, List<NodeFormulaModel>> CalculationStepsAfter { get; set; }

        public List<TreeRecalculationModel> TreeRecalculationModels { get; set; }

        public int PeriodId { get; set; }

        public int ReferencePeriod { get; set; }

        public int CompanyId { get; set; }

        public CompanyType CompanyType { get; set; }

        public string UserId { get; set; }

        public List<int> AdjustmentIdList { get; set; }

        public List<NodeViewModel> UnsavedNodes { get; set; }



        /// <summary>
        /// Clears the lists, both step dictionaries and all five flags. EdgesToAdd, EdgesToDelete,
        /// PeriodId, ReferencePeriod, CompanyId, CompanyType and UserId stay unchanged.
        /// TreeRecalculationModels keeps its entries, each emptied in place. Any collection set to
        /// null through its setter makes this throw.
        /// </summary>
        public void ClearObject()
        {
            UnsavedNodes.Clear();
            FormulasToAdd.Clear();
            FormulasToDelete.Clear();
            AdjustmentIdList.Clear();
            FinalModifiedKeys.Clear();
            InitialModifiedKeys.Clear();
            CalculationStepsAfter.Clear();
            CalculationStepsBefore.Clear();
            ShouldCheckForLoop = false;
            ShouldUpdateGraph = false;
            ShouldGetCalculationStepBefore = false;
            ShouldCalculateBalance = false;
            ShouldCalculateVariance = false;
            foreach(var model in TreeRecalculationModels)
            {
                model.ClearObject();
            }
        }
    }


}
