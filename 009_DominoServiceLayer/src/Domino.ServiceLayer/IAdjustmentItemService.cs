using System;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Provides methods for AdjustmentItem data access layer.
    /// </summary>
    public interface IAdjustmentItemService
    {
        /// <summary>
        /// Finds the name of AdjustmentItem.
        /// </summary>
        /// <param name="id">Id of the AdjustmentItem whose name is wanted to find.</param>
        /// <returns>Name of the AdjustmentItem specified by id.</returns>
        string GetEntityName(int id);

        /// <summary>
        /// Gets the adjustment item by id.
        /// </summary>
        /// <param name="id">Id of the adjustment item which is wanted to be retrieved.</param>
        /// <returns>Returns adjustment item found by the id.</returns>
        AdjustmentItem GetAdjustmentItem(int id);

        /// <summary>
        /// Finds adjustment item and fills additional information.
        /// </summary>
        /// <param name="model">Model to get adjustment item.</param>
        /// <returns>Adjustment item.</returns>
        AdjustmentItemModel GetAdjustmentItem(AdjustmentItemGetInfoModel model);

        /// <summary>
        /// Gets the variance adjustment item of given adjustment.
        /// </summary>
        /// <param name="adjustmentId">The id of the adjustment which holds the variance item.</param>
        /// <param name="periodId">The period id of the variance item.</param>
        /// <returns>Returns variance item of given adjustment.</returns>
        AdjustmentItem GetVarianceAdjustmentItem(int adjustmentId, int periodId);

        /// <summary>
        /// Gets the items of adjustment.
        /// </summary>
        /// <param name="adjustmentId">The id of the adjustment which holds the items.</param>
        /// <returns>All adjustment items of given adjustment.</returns>
        List<AdjustmentItem> GetAdjustmentItems(int adjustmentId);

        /// <summary>
        /// Gets the items of adjustment.
        /// </summary>
        /// <param name="idList">The id of the adjustment which holds the items.</param>
        /// <param name="toUpdate">Check if items will be updated later.</param>
        List<AdjustmentItem> GetAdjustmentItems(List<int> idList, bool toUpdate = false);

        /// <summary>
        /// Gets the adjustment items from an adjustment id list.
        /// </summary>
        /// <param name="adjustmentIdList">List that contains adjustment ids.</param>
        /// <returns>Returns a list of adjustment items.</returns>
        List<AdjustmentItem> GetAdjustmentsItems(List<int> adjustmentIdList);

        /// <summary>
        /// Prepares the node mapping information of the adjustment item.
        /// </summary>
        /// <param name="model">Model to get adjustment items.</param>
        /// <returns>Model that contains adjustment items.</returns>
        LeafMappingDataModel GetNodeAmountForAdjustmentItem(LeafMappingFilterModel model);

        /// <summary>
        /// Returns the id of adjustment which the specified item is assigned to.
        /// </summary>
        /// <param name="periodId">Id of the period that the requested adjustment item id belongs to.</param>
        /// <param name="adjustmentItemId">Id of the specified adjustment item.</param>
        /// <returns>Returns the id of adjustment.</returns>
        int GetAdjustmentIdOfItem(int periodId, int adjustmentItemId);

        /// <summary>
        /// Filters the adjustment items by the filter fields given on the view.
        /// </summary>
        /// <param name="model">Model which holds the filter fields.</param>
        /// <returns>Returns adjustment items as a list</returns>
        AdjustmentItemPageModel FilterBy(AdjustmentItemFilterModel model);

        /// <summary>
        ///  Validates the model before creating a new adjustment item.
        /// </summary>
        /// <param name="model">Model that is going to be validated.</param>
        /// <param name="adjustment">Adjustment of the item in creation.</param>
        /// <returns>Returns the list of error messages.</returns>
        List<ErrorMessage> ValidateModelBeforeCreate(AdjustmentItemAddModel model, Adjustment adjustment);

        /// <summary>
        /// Prepares relevant model before Create action.
        /// </summary>
        /// <param name="model">Model to create an adjustment item.</param>
        /// <param name="adjustment">Adjustment of the item in creation.</param>
        void PrepareModelBeforeCreateItem(AdjustmentItemAddModel model, Adjustment adjustment = null);

        /// <summary>
        /// Creates an adjustment item.
        /// </summary>
        /// <param name="model">Model that is going to be created.</param>
        /// <returns>Id of created item.</returns>
        Task<int> CreateItemAsync(AdjustmentItemAddModel model);

        /// <summary>
        /// Validates the model before update.
        /// </summary>
        /// <param name="model">Model that is going to be validated.</param>
        /// <param name="adjustment">Current adjustment of the adjustment item which is going to be updated.</param>
        /// <param name="adjustmentItem">Original state of updating item.</param>
        CommonResponse ValidateModelBeforeUpdate(AdjustmentItemViewModel model, Adjustment adjustment, AdjustmentItem adjustmentItem);

        /// <summary>
        /// Prepares relevant model before update Action.
        /// </summary>
        /// <param name="model">Model that holds update information.</param>
        /// <param name="originalItem">Original state of updating item.</param>
        /// <param name="adjustment">Current adjustment of the adjustment item which is going to be updated.</param>
        void PrepareModelBeforeUpdate(AdjustmentItemViewModel model, AdjustmentItem originalItem, Adjustment adjustment);

        /// <summary>
        /// Updates the adjustment item.
        /// </summary>
        /// <param name="model">Model that is going to be updated.</param>
        /// <param name="adjustmentItem">Object to update.</param>
        void UpdateItem(AdjustmentItemViewModel model, AdjustmentItem adjustmentItem = null);

        /// <summary>
        /// Gets error message about deletion of an adjustment when it is not branching.
        /// </summary>
        /// <param name="adjustment">Adjustment to check.</param>
        /// <returns>Returns error message if it is not possible to delete it.</returns>
        ErrorMessage IsAdjustmentOpenToDeleteItems(Adjustment adjustment);

        /// <summary>
        /// Deletes the adjustment item.
        /// </summary>
        /// <param name="id">Id of the adjustment item which is wanted to be deleted.</param>
        void DeleteItem(int id);

        /// <summary>
        /// Gets error message if it is not possible to change the stateType of item(s).
        /// </summary>
        /// <param name="adjustmentItems">Item(s) to check.</param>
        /// <param name="adjustments">List of adjustments.</param>
        /// <param name="newStateType">The new stateType of the item(s).</param>
        /// <param name="periodId">The id of the period.</param>
        /// <param name="companyType">The type of the company.</param>
        ErrorMessage IsChangeAdjustmentItemStateTypePossible(List<AdjustmentItem> adjustmentItems, List<Adjustment> adjustments,
            StateType newStateType, int periodId, CompanyType companyType);

        /// <summary>
        /// Changes the StateType of list of adjustment items.
        /// </summary>
        /// <param name="adjustmentItems">List of adjustment items to change StateType.</param>
        /// <param name="newState">The new state of the items.</param>
        /// <returns>Returns changed values.</returns>
        List<int> ChangeAdjustmentItemsStateType(List<AdjustmentItem> adjustmentItems, StateType newState);

        /// <summary>
        /// Gets the priority of the last adjustment item in given period and given adjustment.
        /// </summary>
        /// <param name="periodId">The period whose items will be checked.</param>
        /// <param name="adjustmentId">The adjustment whose items will be checked.</param>
        /// <returns>The priority of the last adjustment item.</returns>
        int GetLastPriority(int periodId, int adjustmentId);

        /// <summary>
        /// Rearranges the priorities of adjustment items before a new item is going to be added.
        /// </summary>
        /// <param name="periodId">The period whose items will be rearranged</param>
        /// <param name="adjustmentId">The adjustment whose items will be rearranged.</param>
        /// <param name="priority">The priority of the new item.</param>
        /// <returns>Returns the ids of the changed items.</returns>
        List<int> RearrangePrioritiesBeforeCreate(int periodId, int adjustmentId, int priority);

        /// <summary>
        /// Rearranges the priorities of adjustment items before an item is going to be updated.
        /// </summary>
        /// <param name="periodId">The period whose items will be rearranged.</param>
        /// <param name="adjustmentId">The adjustment whose items will be rearranged.</param>
        /// <param name="oldPriority">Old priority of the item which priority is going to be changed.</param>
        /// <param name="newPriority">The new priority of the item that will be updated.</param>
        /// <returns>Returns the ids of the changed items.</returns>
        Task<List<int>> RearrangePrioritiesBeforeUpdateAsync(int periodId, int adjustmentId, int oldPriority, int newPriority);

        /// <summary>
        /// Checks whether an item which has the same priority number exists in an adjustment or not.
        /// </summary>
        /// <param name="periodId">The period whose adjustments will be checked.</param>
        /// <param name="adjustmentId">The adjustment whose items will be checked.</param>
        /// <returns>True if an adjustment item that has the same priority number exists; false if not.</returns>
        bool IsRepeatedPriorityExist(int periodId, int adjustmentId);

        /// <summary>
        /// Resets the priorities of the items in the given period and given adjustment.
        /// </summary>
        /// <param name="periodId">The period whose items will be changed.</param>
        /// <param name="adjustmentId">The adjustment whose items will be rearranged.</param>
        /// <returns>Returns the id's of the changed items.</returns>
        Task<List<int>> ResetPrioritiesAsync(int periodId, int adjustmentId);

        /// <summary>
        /// Checks whether an adjustment item which has higher priority than the given target number exists or not.
        /// </summary>
        /// <param name="periodId">The period whose items will be checked.</param>
        /// <param name="adjustmentId">The adjustment whose items will be checked.</param>
        /// <param name="targetPriority">The priority number to check.</param>
        /// <returns>True if an adjustment item which has higher priority exists; False if not.</returns>
        bool IsLowerPriorityExist(int periodId, int adjustmentId, int targetPriority);

        /// <summary>
        /// Rearranges the priorities of the items after an item is going to be deleted.
        /// </summary>
        /// <param name="periodId">The period whose items will be checked.</param>
        /// <param name="adjustmentId">The adjustment whose items will be rearranged.</param>
        /// <param name="targetPriority">The priority number of the item that is going to be deleted.</param>
        /// <returns>Returns the id's of the changed items.</returns>
        Task<List<int>> RearrangePrioritiesAfterDeleteAsync(int periodId, int adjustmentId, int targetPriority);

        /// <summary>
        /// Increases or decreases priority for given Adjustment Item.
        /// </summary>
        /// <param name="model">Model to change priority.</param>
        /// <returns>Response model with adjustment item and status code.</returns>
        AdjustmentItemResponseModel IncreaseOrDecreasePriority(ChangePriorityModel model);

        /// <summary>
        /// Fills information of response model.
        /// </summary>
        /// <param name="model">Response model to be filled.</param>
        /// <param name="updatedItems">List of changed items.</param>
        /// <param name="adjustmentId">Adjustment that holds the item in which the information will be filled.</param>
        /// <param name="companyType">Type of company.</param>
        /// <param name="periodId">Period that holds the item in which the information will be filled.</param>
        /// <param name="amountType">The preferred amount type.</param>
        /// <param name="referencePeriod">The reference period of a consolidated view.</param>
        void FillResponseModel(AdjustmentItemResponseModel model, List<int> updatedItems, int adjustmentId, CompanyType companyType, int periodId, AmountType amountType, int referencePeriod);

        /// <summary>
        /// Checks whether an adjustment with the same property already exists in the given period.
        /// </summary>
        /// <param name="periodId">The period id of the model.</param>
        /// <param name="id">Id of the item.</param>
        /// <param name="adjustmentId">Id of the adjustment whose new code will be revealed.</param>
        /// <param name="value">The purposed new value of the adjustment.</param>
        bool IsAdjustmentItemCodeUnique(int periodId, int id, int adjustmentId, int value);
    }
}
