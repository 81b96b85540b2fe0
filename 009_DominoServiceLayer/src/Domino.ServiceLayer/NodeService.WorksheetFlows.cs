/*
 * Routes worksheet changes by company type and rebuilds a period's stored formula graph. The
 * recalculation deletes the period's stored graph, runs up to four optional steps on the caller's
 * graph in a fixed order, then writes the graph's nodes back under the same period key. The file
 * storage entry is the only state shared across steps apart from the graph itself.
 */
namespace Domino.ServiceLayer
{
    #region Using

    using ActionLogger;
    using AutoMapper;
    using Cache;
    using CommonResource;
    using CommonResource.Enums;
    using DataLayer;
    using DataLayer.Contracts;
    using DataLayer.ProcedureInputs;
    using DataLayer.SqlUserDefinedDataTypes;
    using DomainClasses;
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Drawing;
    using DocumentFormat.OpenXml.Drawing.Spreadsheet;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;
    using ExcelDataReader;
    using FileIO;
    using FileStorage;
    using MongoDB.Driver;
    using MongoDB.Driver.Linq;
    using System;
    using System.Collections.Concurrent;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Reflection.Emit;
    using System.Threading.Tasks;
    using System.Web;
    using Utility;
    using Utility.Extensions;

    using ViewModels;
    using ViewModels.ViewModels.BalanceReport;
    using Utility.Helper;

    #endregion


    public partial class NodeService : INodeService
    {
        private async Task RefreshGroupOrCompanyWorksheetFlows(WorksheetUpdateModel combinedModel)
        {
            // Only CompanyType.Group takes the update path; every other company type falls through
            // to SaveWorksheetAsync.
            if (combinedModel.CompanyType == CompanyType.Group)
            {
                await UpdateWorksheetAsync(combinedModel);
                // Returning here keeps a group update from also being saved.
                return;
            }

            await SaveWorksheetAsync(combinedModel);
        }

        private async Task RecalculateDb(RecalculationModel model, Graph<NodeFormulaModel> graph)
        {
            // The stored graph is removed before any step runs, so if a later await throws, this
            // period has no stored graph until a later run completes.
            fileStorage.DeleteDb(CacheProvider.Graph,
                string.Format(CacheProvider.Period, model.PeriodId));

            #region Delete formulas and then add

            // Each of the four steps runs only when HasItems reports entries in its collection, so
            // a model with nothing to change goes straight to the final write.
            if (CollectionHelpers.HasItems(model.FormulasToDelete))
            {
                await BuildGraphAsync(graph, model.FormulasToDelete, model.PeriodId, model.CompanyType,
                    model.CompanyId);
            }

            #endregion

            #region - 2: Remove edges

            if (CollectionHelpers.HasItems(model.EdgesToDelete))
            {
                // This step is synchronous and completes before the formula step starts.
                CollectAllPaths(graph, model.EdgesToDelete);
            }

            #endregion

            #region - 3: Add formulas

            if (CollectionHelpers.HasItems(model.FormulasToAdd))
            {
                await ValidateGraphAsync(
                    graph, model.FormulasToAdd, model.PeriodId,
                    model.CompanyType, model.CompanyId, model.UnsavedNodes, false
                );
            }

            #endregion

            #region 4: Save edges

            if (CollectionHelpers.HasItems(model.EdgesToAdd))
            {
                await DeleteEdgesAsync(graph, model.EdgesToAdd, model.PeriodId, model.CompanyType, false);
            }

            #endregion

            // Serializes GraphNodes with ListToJson and stores it under the same formatted period
            // key that was deleted above.
            fileStorage.AddOrUpdate(CacheProvider.Graph,
                string.Format(CacheProvider.Period, model.PeriodId),
                graph.GraphNodes.ListToJson(),
                string.Format(CacheProvider.Period, model.PeriodId));
        }
    }
}
