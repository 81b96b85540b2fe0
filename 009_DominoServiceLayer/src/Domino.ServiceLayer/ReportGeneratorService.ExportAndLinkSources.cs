/*
 * Computes linked-cell values across report templates and exports table templates as PDF, Excel,
 * HTML and chart images. For links, CalculateLinkSourcesProcess collects sources through
 * FindLinkSources, which follows link tags until no new ones appear. It builds a graph in which
 * edges run from a referenced tag to the source that references it, splits the graph into levels
 * with GroupPathsByLevel, and interprets level 1 first so later levels can use results already
 * produced. The export methods reuse one options object, setting its TableTemplateId before each
 * CalculateReportTableData call. Long-running methods check processService for cancellation
 * between steps.
 */
using Domino.ChartHandler;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;
using Domino.FileIO.Excel;
using Domino.FileIO.Html;
using Domino.FileIO.Pdf;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.FileIO.ReportProfiles.ExcelProfiles;
using Domino.FileIO.Utility;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Domino.ViewModels.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        /// <summary>
        /// Orders keys so that each key's dependencies that are themselves keys come before it.
        /// Dependencies that are not keys are ignored because of the Intersect. Example {A:[B],
        /// B:[C], C:[]}: A adds B and then A, giving [B,A]; for B, C is missing while B is present,
        /// so C is inserted at B's index, giving [C,B,A]; C has no dependencies and is already
        /// listed.
        /// </summary>
        private List<string> OrderDependencyKeys(Dictionary<string, List<string>> cellDepsDictionary)
        {
            List<string> allKey = cellDepsDictionary.Select(x => x.Key).ToList();
            List<string> sortedList = new List<string>();
            List<string> intersection;
            int depIndex;
            foreach (var cellDep in cellDepsDictionary)
            {
                // Intersect also removes duplicate dependencies, so each one is placed only once
                // per key.
                intersection = cellDep.Value.Intersect(allKey).ToList();
                if (intersection.HasItems())
                {
                    foreach (string item in intersection)
                    {

                        // Neither is placed yet, so the dependency is appended and the key is
                        // appended after it by the check below the loop.
                        if (!sortedList.Contains(cellDep.Key) && !sortedList.Contains(item))
                        {
                            sortedList.Add(item);
                        }
                        else if (sortedList.Contains(cellDep.Key) && !sortedList.Contains(item))
                        {
                            depIndex = sortedList.IndexOf(cellDep.Key);
                            // Inserting at the key's index shifts the key right, so the dependency
                            // ends up just before it.
                            sortedList.Insert(depIndex, item);
                        }
                        else if (sortedList.Contains(cellDep.Key) && sortedList.Contains(item))
                        {
                            depIndex = sortedList.IndexOf(cellDep.Key);
                            int itemIndex = sortedList.IndexOf(item);
                            // A dependency already ahead of the key is left where it is; only one
                            // found after the key is moved in front of it.
                            if (itemIndex > depIndex)
                            {
                                sortedList.Remove(item);
                                sortedList.Insert(depIndex, item);
                            }
                        }
                    }

                }
                if (!sortedList.Contains(cellDep.Key))
                {
                    sortedList.Add(cellDep.Key);
                }
            }
            return sortedList;
        }
        public Dictionary<int, List<TableTemplateCellViewModel>> CalculateLinkSourcesProcess(List<ReportTemplate> reportTemplates,
            TableTemplatePreviewOptions options, ProcessingUpdateModel processingUpdate)
        {
            // The increment is set before any UpdateProcess call, so both later updates use this
            // step size.
            processService.SetIncrementValue(processingUpdate.Id, 5);
            Dictionary<int, List<TableTemplateCellViewModel>> returnCells = new Dictionary<int, List<TableTemplateCellViewModel>>();
            // On cancel, the method returns whatever is in returnCells at that point, which is an
            // empty dictionary at every check here.
            if (processService.GetProcessStatus(processingUpdate.Id) == ProcessStatus.Cancel)
            {
                return returnCells;
            }
            List<int> reportTemplateIds = reportTemplates.Select(x => x.Id).ToList();
            List<LinkSource> linkSources = FindLinkSources(reportTemplateIds, options.CurrentCompanyPeriodId);

            // Without sources nothing is interpreted and no progress update is sent.
            if (!linkSources.HasItems())
            {
                return returnCells;
            }
            if (processService.GetProcessStatus(processingUpdate.Id) == ProcessStatus.Cancel)
            {
                return returnCells;
            }
            Graph<ReportTemplateLinkModel> linkGraph = BuildLinkGraph(linkSources);
            Dictionary<int, List<ReportTemplateLinkModel>> linkLevels = GroupPathsByLevel(linkGraph);
            processService.UpdateProcess(processingUpdate);
            if (processService.GetProcessStatus(processingUpdate.Id) == ProcessStatus.Cancel)
            {
                return returnCells;
            }
            ReportInterpretingOptions templatePreviewModel = BuildInterpretingOptions(options);
            // Marks the options for linked-cell interpretation and turns off pre-calculated cells
            // for this run.
            templatePreviewModel.ForLinkedCell = true;
            templatePreviewModel.UsePreCalculatedCells = false;
            // The result is keyed by report template id and holds the interpreted cells of every
            // link source in that template.
            returnCells = InterpretReportTemplateCells(linkLevels, templatePreviewModel, reportTemplates);
            processService.UpdateProcess(processingUpdate);
            return returnCells;
        }

        /// <summary>
        /// Starts from the cached destinations of the given templates and follows source tags
        /// transitively. Each round loads sources only for tags not loaded before, so the loop ends
        /// once a round brings no new tags. Example: destinations point to T1; T1's cells link to
        /// T2 and T1; only T2 is fetched next; if T2 links only back to T1, the list is empty and
        /// the loop stops.
        /// </summary>
        private List<LinkSource> FindLinkSources(List<int> reportTemplateIds, int currentCompanyPeriodId)
        {
            List<LinkDestination> linkDestinations = GetCachedDestinationBasedOnTemplateIds(reportTemplateIds, currentCompanyPeriodId);

            if (!linkDestinations.HasItems())
            {
                // No destinations means no starting tags, so an empty list is returned and the
                // caller stops early.
                return new List<LinkSource>();
            }
            List<string> tags = linkDestinations.Select(l => l.SourceTag).Distinct().ToList();
            List<LinkSource> linkSources = GetCachedSourcesBasedOnTags(tags, currentCompanyPeriodId);
            // Except removes both tags already loaded and duplicates, so each tag is requested at
            // most once.
            List<string> subTags = BuildNodeTooltips(linkSources).Except(tags).ToList();
            while (subTags.HasItems())
            {
                List<LinkSource> subLinkSources = GetCachedSourcesBasedOnTags(subTags, currentCompanyPeriodId);
                linkSources.AddRange(subLinkSources);
                // Tags grows every round; this is what keeps already-fetched tags out of later
                // rounds.
                tags.AddRange(subTags);
                subTags.Clear();
                subTags = BuildNodeTooltips(subLinkSources).Except(tags).ToList();
            }
            return linkSources;
        }

        /// <summary>
        /// Returns the link tag of every non-blank linked cell in the given sources, in order and
        /// possibly with repeats; callers remove repeats with Except.
        /// </summary>
        private List<string> BuildNodeTooltips(List<LinkSource> linkSources)
        {
            List<string> allTags = new List<string>();
            foreach (var linkSource in linkSources)
            {
                List<string> tags = linkSource.Cells.Where(x => !string.IsNullOrWhiteSpace(x.Value) && x.Value.IsLinked()).Select(l => l.Value.GetLinkTag()).ToList();
                allTags.AddRange(tags);
            }
            return allTags;
        }

        #region create link graph methods

        /// <summary>
        /// Creates one node per tag. A node may already exist as a data-less placeholder made by
        /// ConnectInnerLinks for a tag referenced before its own source was reached; such a node
        /// receives its data here. When a tag has several sources, only the first one seen is kept.
        /// </summary>
        private Graph<ReportTemplateLinkModel> BuildLinkGraph(List<LinkSource> linkSources)
        {
            Graph<ReportTemplateLinkModel> linkGraph = new Graph<ReportTemplateLinkModel>();
            foreach (var linkSource in linkSources)
            {
                GraphNode<ReportTemplateLinkModel> newNode = linkGraph.GraphNodes.FirstOrDefault(l => l.Key == linkSource.Tag);
                var linkValue = new ReportTemplateLinkModel()
                {
                    TableTemplateId = linkSource.ReportTemplateId,
                    CellAddress = linkSource.CellAddress,
                    CellValueType = linkSource.CellValueType,
                    Cells = linkSource.Cells,
                };
                if (newNode == null)
                {
                    newNode = new GraphNode<ReportTemplateLinkModel>(linkSource.Tag, linkValue);
                    linkGraph.AddNode(newNode);
                    // Links are wired only when a node first gets data, so a repeated tag does not
                    // add edges twice.
                    ConnectInnerLinks(linkGraph, newNode);
                }
                else if (newNode.GetData() == null)
                {
                    newNode.UpdateData(linkValue);
                    ConnectInnerLinks(linkGraph, newNode);
                }
            }
            return linkGraph;
        }

        /// <summary>
        /// For each tag referenced inside the node's cells, adds an edge from that tag's node to
        /// this node, so edges point from the referenced source to the source that depends on it.
        /// Referenced tags not yet in the graph get a placeholder node with no data, which
        /// BuildLinkGraph fills if that source appears later.
        /// </summary>
        private void ConnectInnerLinks(Graph<ReportTemplateLinkModel> linkGraph, GraphNode<ReportTemplateLinkModel> newNode)
        {
            List<string> innerTags = newNode.GetData().GetInnerLinks();
            if (innerTags.HasItems())
            {
                foreach (var innerTag in innerTags)
                {
                    GraphNode<ReportTemplateLinkModel> currentNode = linkGraph.GetNode(innerTag);
                    if (currentNode == null)
                    {
                        currentNode = new GraphNode<ReportTemplateLinkModel>(innerTag);
                        linkGraph.AddNode(currentNode);
                    }
                    linkGraph.AddDirectedEdge(currentNode, newNode);
                }
            }

        }

        #endregion

        #region create links level methods

        /// <summary>
        /// سلول های منابع لینک را سطح به سطح (اول منابعی که به منبع دیگری وابسته نیستند) تفسیر می کند
        /// </summary>
        private Dictionary<int, List<TableTemplateCellViewModel>> InterpretReportTemplateCells(Dictionary<int, List<ReportTemplateLinkModel>> linkLevels,
            ReportInterpretingOptions options, List<ReportTemplate> reportTemplates)
        {
            var doneCells = new Dictionary<int, List<TableTemplateCellViewModel>>();
            foreach (var level in linkLevels.OrderBy(l => l.Key))
            {
                foreach (var link in level.Value)
                {
                    // The JSON round trip produces new cell objects, so interpretation works on
                    // copies and the cells held by the link model stay as loaded.
                    var cells = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TableTemplateCellViewModel>>(Newtonsoft.Json.JsonConvert.SerializeObject(link.Cells));
                    options.ReportTemplateId = link.TableTemplateId;
                    // When the template is not in the list, the title from the previous link is
                    // kept.
                    options.Title = reportTemplates.FirstOrDefault(t => t.Id == link.TableTemplateId)?.Title ?? options.Title;
                    // doneCells is passed in and grows after every link, so each call receives the
                    // cells of all links handled before it, including those from lower levels.
                    InterpretCells(options, cells, doneCells);
                    if (!doneCells.ContainsKey(link.TableTemplateId))
                    {
                        doneCells.Add(link.TableTemplateId, new List<TableTemplateCellViewModel>());
                    }
                    doneCells[link.TableTemplateId].AddRange(cells);
                }
            }
            return doneCells;
        }

        /// <summary>
        /// Assigns each node to a level equal to the furthest position it reaches in any path,
        /// counting from 1. Level n takes the nth key of every long enough path and drops keys that
        /// appear after position n in any path. Example with paths [A,B,C] and [A,C]: level 1 is
        /// {A}; level 2 has B and C, but C appears at position 3 of the first path, so only {B};
        /// level 3 is {C}; level 4 is empty.
        /// </summary>
        private Dictionary<int, List<ReportTemplateLinkModel>> GroupPathsByLevel(Graph<ReportTemplateLinkModel> linkGraph)
        {
            int level = 1;
            Dictionary<int, List<ReportTemplateLinkModel>> linkDictionary = new Dictionary<int, List<ReportTemplateLinkModel>>();
            // Each path is an array of node keys in edge order, so earlier positions are sources
            // that later positions depend on.
            List<string[]> allPaths = linkGraph.FindAllPaths();
            List<GraphNode<ReportTemplateLinkModel>> currentGraphNodes;
            do
            {
                List<string> nodeNames = allPaths
                    .Where(d => d.Length >= level)
                    .Select(d => d[level - 1])
                    .Distinct()
                    .ToList();
                // Every key positioned after the current level in some path; such nodes belong to
                // a deeper level.
                List<string> tagNames = allPaths
                    .Where(d => d.Length > level)
                    .SelectMany(d => d.Skip(level))
                    .ToList();
                nodeNames = nodeNames.Except(tagNames).ToList();
                currentGraphNodes = linkGraph.GraphNodes.Where(l => nodeNames.Contains(l.Key)).ToList();
                // Placeholder nodes with no data are kept out of the level lists, though they
                // still count toward continuing the loop.
                linkDictionary.Add(level, currentGraphNodes.Select(l => l.GetData()).Where(d => d != null).ToList());
                level++;
            } while (currentGraphNodes.HasItems());
            return linkDictionary;
        }

        #endregion

        /// <summary>
        /// Fills the template's ReportData with freshly calculated table data, renders it to HTML,
        /// and converts that HTML to a PDF. The returned model is the PDF link, or an empty string
        /// with an error.
        /// </summary>
        public ReturnModel<string> GetTableTemplatePdf(TableTemplatePreviewOptions options, TableTemplateInfoModel template)
        {
            ReturnModel<string> result = new ReturnModel<string>
            {
                Model = string.Empty
            };
            if (template == null)
            {
                result.Errors.Add(new ErrorMessage { Code = ErrorCodes.LoadPdfEmptyFileError });
                return result;
            }
            template.ReportData = this.CalculateReportTableData(options).Model;
            // The title passed to Pdf.Create always carries a trailing " _ " separator.
            string title = template.Title + " _ ";
            string pdfLink = Pdf.Create(Html.CreateTablePreview(template), PdfMode.InternalUse, string.Empty, title, false);
            if (!string.IsNullOrEmpty(pdfLink))
            {
                // The tilde is stripped from the link before returning it to the caller.
                result.Model = pdfLink.RemoveTilde();
            }
            else
            {
                result.Errors.Add(new ErrorMessage { Code = ErrorCodes.PostSaveMagazinePdfError });
            }
            return result;
        }

        /// <summary>
        /// Builds an Excel file from one or several table templates. Any calculation error, or a
        /// template with no rows, stops the export and returns only that first error.
        /// </summary>
        public ReturnModel<string> GetTableTemplateExcel(TableTemplatePreviewOptions model)
        {
            ReturnModel<string> result = new ReturnModel<string>
            {
                Model = string.Empty
            };
            List<TableTemplateDataViewModel> tableTemplateDataViewModels = new List<TableTemplateDataViewModel>();

            // A null IdList makes the comparison false, so a missing list is treated like a single
            // export of model.TableTemplateId.
            var multi = model.IdList?.Count > 1;
            string excelName = string.Empty;
            if (multi)
            {
                foreach (var id in model.IdList)
                {
                    // The caller's options object is changed in place; after the loop it keeps the
                    // last id in the list.
                    model.TableTemplateId = id;
                    var templateData = this.CalculateReportTableData(model);
                    if (templateData != null && templateData.Errors.HasItems())
                    {
                        result.Errors.Add(templateData.Errors.GetFirstItem());
                        return result;
                    }
                    if (templateData == null || templateData.Model.ReportRows.Count <= 0)
                    {
                        result.Errors.Add(new ErrorMessage { Code = ErrorCodes.LoadPdfEmptyFileError });
                        return result;
                    }
                    tableTemplateDataViewModels.Add(templateData.Model);
                }
                // The multi-template name starts empty, so the file name consists only of the
                // date-time part plus the extension.
                excelName = excelName.AddDateTimeToFileName() + ".xlsx";
            }
            else
            {
                var templateData = this.CalculateReportTableData(model);
                // Errors are checked before emptiness, so a calculation error is returned in place
                // of the empty-file error.
                if (templateData != null && templateData.Errors.HasItems())
                {
                    result.Errors.Add(templateData.Errors.GetFirstItem());
                    return result;
                }
                if (templateData == null || templateData.Model.ReportRows.Count <= 0)
                {
                    result.Errors.Add(new ErrorMessage { Code = ErrorCodes.LoadPdfEmptyFileError });
                    return result;
                }
                tableTemplateDataViewModels.Add(templateData.Model);
                excelName = templateData.Model.Name.AddDateTimeToFileName() + ".xlsx";
            }
            // BeCalculated, ActiveHyperLinks, AmountType and the inverse of RemoveHiddens are
            // passed straight to the writer, which produces the returned model.
            return excelWriter.GenerateTableTemplateExcel(tableTemplateDataViewModels, excelName,
                                                            model.BeCalculated, model.ActiveHyperLinks, !model.RemoveHiddens,
                                                            model.AmountType);

        }

        /// <summary>
        /// Turns already calculated template contents into HTML tables and skips null entries. Each
        /// entry carries its template id and warnings.
        /// </summary>
        public List<TableTemplateHtmlModel> GetReportTemplateContentsHtml(List<TableTemplateDataReturnModel> templateContents)
        {
            var htmlResult = new List<TableTemplateHtmlModel>();
            foreach (var templateContent in templateContents)
            {
                if (templateContent != null)
                {
                    htmlResult.Add(new TableTemplateHtmlModel()
                    {
                        Id = templateContent.Model.Id,
                        Warnings = templateContent.Warnings,
                        Content = Html.CreatePageDataTable(templateContent.Model)
                    });
                }
            }
            return htmlResult;

        }

        /// <summary>
        /// Writes the cell-bind descriptions to an Excel sheet using the columns of
        /// CellBindDescriptionExcelProfile. If a file path is produced, the file is saved and its
        /// details are stored as JSON in the process output. The process is updated either way, so
        /// a failed export still reports progress, just without output.
        /// </summary>
        public void GenerateCellBindExcelReport(List<CelLBindDescription> data, ProcessingUpdateModel processUpdateModel)
        {
            var profile = new CellBindDescriptionExcelProfile();
            var reportRows = data.CreateReportRows(profile.ReportColumns);
            var excelRequestModel = new ExcelRequestModel
            {
                ExcelType = profile.ReportEntity,
                ReportColumns = profile.ReportColumns,
                ReportRows = reportRows,
                SheetName = "گزارش ارتباطات حسابداری",
            };

            var excelResponse = excelWriter.GenerateExcel(excelRequestModel);
            if (excelResponse != null && !string.IsNullOrWhiteSpace(excelResponse.Model))
            {
                string excelpath = excelResponse.Model;
                string fileName = Path.GetFileName(excelpath);
                // The saved path from commonService is what goes into the output; the name comes
                // from the writer's original path.
                string fullAddress = commonService.SaveFilePath(excelpath, FileType.General, false);
                List<FileProperty> excelResultFilePath = new List<FileProperty>
                {
                   new FileProperty
                   {
                       Address = fullAddress,
                       FileType = FileType.CellBindExcel,
                       FileName = fileName
                   }
                };
                //process status
                processUpdateModel.Output.Output = excelResultFilePath.ListToJson();
            }

            processService.UpdateProcess(processUpdateModel);

        }

        /// <summary>
        /// Calculates each template with cell comparison turned on and returns its HTML with its
        /// warnings. ShouldCompareCells stays set on the caller's options afterwards, and templates
        /// whose calculation returns null are left out.
        /// </summary>
        public List<TableTemplateHtmlModel> GetReportTemplateContentsHtml(List<int> reportTemplates, TableTemplatePreviewOptions options)
        {
            var htmlResult = new List<TableTemplateHtmlModel>();
            var templateData = new List<TableTemplateDataViewModel>();
            options.ShouldCompareCells = true;
            foreach (var reportTemplateId in reportTemplates)
            {
                options.TableTemplateId = reportTemplateId;
                var templateContent = this.CalculateReportTableData(options);
                if (templateContent != null)
                {
                    templateData.Add(templateContent.Model);
                    htmlResult.Add(new TableTemplateHtmlModel()
                    {
                        Id = reportTemplateId,
                        Warnings = templateContent.Warnings,
                        Content = Html.CreatePageDataTable(templateContent.Model)
                    });
                }
            }
            return htmlResult;
        }

        /// <summary>
        /// Renders each chart into chart.ImageSrc. The template contents are written as JSON to a
        /// temporary file, and the render URL passes that file's name as sourceName. The file is
        /// deleted only after every chart has been rendered.
        /// </summary>
        public void GetReportTemplateChartsHtml(List<TableTemplateDataViewModel> templateContents, List<ChartHtmlModel> chartList,
             string siteName, string requestScheme)
        {
            // The date-time suffix keeps the temp file name apart from other files made by earlier
            // calls.
            var fileName = "temp".AddDateTimeToFileName();
            var filePath = FileUtility.GenerateFile(templateContents.ListToJson(), "~/Files/Temp/", fileName + ".txt");
            foreach (var chart in chartList)
            {
                var chartRelatedInfo = GetChartInfo(chart.ReportTemplateId, chart.ChartId, false);

                // Charts without chart info are skipped, and their ImageSrc is left as it was.
                if (chartRelatedInfo == null)
                {
                    continue;
                }
                var url = string.Format("/reports/renderchartfromsource?sourceName={0}&tableTemplateId={1}&chartId={2}", fileName, chart.ReportTemplateId, chart.ChartId);
                chartRelatedInfo.Url = requestScheme + "://" + siteName + url;
                chart.ImageSrc = chartService.RenderChart(chartRelatedInfo);
            }
            FileUtility.Delete(filePath);
        }

        /// <summary>
        /// Calculates each template with cell comparison turned on and calls ExtractCells on its
        /// model before wrapping it with its errors and warnings. Null results are left out, so the
        /// output can be shorter than the id list.
        /// </summary>
        public List<TableTemplateDataReturnModel> GetReportTemplateContents(List<int> reportTemplates, TableTemplatePreviewOptions options)
        {
            var templateContents = new List<TableTemplateDataReturnModel>();
            options.ShouldCompareCells = true;
            foreach (var reportTemplateId in reportTemplates)
            {
                options.TableTemplateId = reportTemplateId;
                var templateContent = this.CalculateReportTableData(options);
                if (templateContent != null)
                {
                    templateContent.Model.ExtractCells();
                    templateContents.Add(
                        new TableTemplateDataReturnModel
                        {
                            Model = templateContent.Model,
                            Errors = templateContent.Errors,
                            Warnings = templateContent.Warnings
                        });
                }
            }
            return templateContents;
        }

        /// <summary>
        /// Calculates each template with the caller's options unchanged except TableTemplateId and
        /// returns only the models, dropping errors and warnings.
        /// </summary>
        public List<TableTemplateDataViewModel> GetTotalCostReportTemplateContents(List<int> reportTemplates, TableTemplatePreviewOptions options)
        {
            List<TableTemplateDataViewModel> templateContents = new List<TableTemplateDataViewModel>();
            foreach (var reportTemplateId in reportTemplates)
            {
                options.TableTemplateId = reportTemplateId;
                var templateContent = this.CalculateReportTableData(options);
                if (templateContent != null)
                {
                    templateContents.Add(templateContent.Model);
                }
            }
            return templateContents;
        }

        /// <summary>
        /// Same calculation as GetTotalCostReportTemplateContents, but with cancellation checks and
        /// progress updates spread over processingUpdate.Share steps.
        /// </summary>
        public List<TableTemplateDataViewModel> GetTotalCostTemplateContentsProcess (List<int> reportTemplates,
            TableTemplatePreviewOptions options, ProcessingUpdateModel processingUpdate)
        {
            // Duplicate ids are removed first, so the step size and the Share adjustment below use
            // the distinct count.
            reportTemplates = reportTemplates.Distinct().ToList();
            List<TableTemplateDataViewModel> templateContents = new List<TableTemplateDataViewModel>();
            int shareCounter = 0;
            // Example: 10 templates with Share 4 give a step of 2, so UpdateProcess runs after
            // templates 2, 4, 6, 8 and 10. With fewer templates than Share the division gives 0,
            // so the step is raised to 1 and every template sends an update.
            int share = reportTemplates.Count / processingUpdate.Share;
            share = share == 0 ? 1 : share;
            int shareDeleteCounter = share;
            foreach (var reportTemplateId in reportTemplates)
            {
                if (processService.GetProcessStatus(processingUpdate.Id) == ProcessStatus.Cancel)
                {
                    // On cancel, the models calculated so far are returned.
                    return templateContents;
                }

                options.TableTemplateId = reportTemplateId;
                var templateContent = this.CalculateReportTableData(options);
                if (templateContent != null)
                {
                    templateContents.Add(templateContent.Model);
                }
                shareCounter++;
                if (shareCounter == shareDeleteCounter)
                {
                    processService.UpdateProcess(processingUpdate);
                    shareDeleteCounter += share;
                }
            }

            // When there are fewer templates than Share, Share grows by the difference; for
            // example 3 templates and Share 5 leave Share at 7.
            if (reportTemplates.Count < processingUpdate.Share)
            {
                processingUpdate.Share = processingUpdate.Share + (processingUpdate.Share - reportTemplates.Count);
            }
            return templateContents;
        }
    }
}
