/*
 * Declares how condition expressions held as strings are checked and turned into MongoDB filter
 * definitions or match documents, along with checks of aggregation phrases and of Gregorian and
 * Persian date strings.
 */
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Collections.Generic;

namespace Domino.ServiceLayer
{
    public interface IConditionTranslator
    {
        #region General
        /// <summary>
        /// The params array lets a caller pass any number of right-side field lists, including
        /// none.
        /// </summary>
        ErrorMessage IsValidExpression(string expression, List<FieldViewModel> leftSideFields, params List<FieldViewModel>[] rightSideFields);
        ConditionCollection GetConditionPresentationForm(string expression);
        #endregion

        #region Bson Condition Converting
        /// <summary>
        /// Field view models describe the left side, and right-side values come as BSON documents
        /// passed through params.
        /// </summary>
        FilterDefinition<BsonDocument> TurnConditionPhraseToBsonFilters(string expression, List<FieldViewModel> leftSideFields, params BsonDocument[] rightTableCells);
        BsonDocument TurnConditionPhraseToMatchPhrase(string expression, List<FieldViewModel> leftSideFields, params BsonDocument[] rightTableCells);
        List<BsonDocument> TurnConditionSetsToMatchPhrases(List<ConditionSet> conditionSets, List<FieldViewModel> leftSideFields, params BsonDocument[] rightTableCells);
        #endregion

        #region Aggregation
        bool IsValidAggregation(string expression);
        string GetAggregationPhrase(string expression);
        #endregion

        #region Date
        bool IsValidGregorianDate(string expression);
        bool IsValidPersainDate(string expression);
        #endregion
    }
}
