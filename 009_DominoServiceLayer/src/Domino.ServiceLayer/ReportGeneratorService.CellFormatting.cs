/*
 * Rewrites the placeholder values in every report content's table cells into angle-bracket tokens,
 * period by period, and saves the changed cells along with a summary of the tree, node and table
 * ids found. ReformatValuesOfReportTemplateCells drives the run and uses a text file under
 * App_Data as a resume log. At start it reads the last line of that file to learn where to
 * restart, and after each report content it appends a line naming the period and template just
 * handled. ProcessReportContent applies a fixed chain of cell transforms and then writes the
 * result through unitOfWork. The log helpers share one file path, so the file must keep the line
 * format that WriteBackupDetail writes.
 */
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.Utility.Helper;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Hosting;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        /// <summary>
        /// Walks periods from highest id to lowest and, inside each period, report contents by
        /// ascending template id, resuming from the last logged position. Example: with last line
        /// "latestPeriod:7-latestTableId:40-entityType:0", periods above 7 are skipped, templates
        /// below 40 in period 7 are skipped, and template 40 itself is handled again.
        /// </summary>
        public void ReformatValuesOfReportTemplateCells()
        {
            var filePath = System.Web.Hosting.HostingEnvironment.MapPath("~/App_Data/backup.txt");
            // Zero in any of these means there is no restart point, so the matching check below
            // lets every period or template through.
            int latestPeriodBackup = 0, latestTableIdBackup = 0, entityTypeBackup = 0;
            if (File.Exists(filePath))
            {
                // Only the last non-blank line counts. It is split on '-' into three parts, and
                // each part's number is taken from after its ':'. A line in any other shape makes
                // the indexing or Int32.Parse throw, which ends the run.
                var backupDetail = File.ReadAllLines(filePath).LastOrDefault(a => !string.IsNullOrWhiteSpace(a))?.Split('-');
                if (backupDetail != null)
                {
                    latestPeriodBackup = Int32.Parse(backupDetail[0].Split(':')[1]);
                    latestTableIdBackup = Int32.Parse(backupDetail[1].Split(':')[1]);
                    entityTypeBackup = Int32.Parse(backupDetail[2].Split(':')[1]);
                }
            }

            // Descending order matters because the resume check below keeps only periods at or
            // below the logged one.
            var ls = periodService.GetPeriodList().OrderByDescending(a => a.Id).Select(e => e.Id).ToList();
            foreach (var periodId in ls)
            {
                if (latestPeriodBackup == 0 || latestPeriodBackup >= periodId)
                {
                    // The list is materialized before sorting, so the ordering by ReportTemplateId
                    // runs in memory. That ascending order is what lets the template check below
                    // act as a lower bound.
                    var reportContents = reportTemplates.Include(e => e.ReportContent)
                                .Where(e => e.PeriodId == periodId && e.ReportContent != null)
                                .Select(e => e.ReportContent).ToList()
                                .OrderBy(e => e.ReportTemplateId).ToList();
                    if (reportContents.Any())
                    {
                        foreach (var rt in reportContents)
                        {
                            if (rt != null)
                            {
                                // After each handled template the bound moves up to its id, so in
                                // ascending order the check keeps passing for the rest of the
                                // period.
                                if (latestTableIdBackup == 0 || latestTableIdBackup <= rt.ReportTemplateId)
                                {
                                    // Lines appended by WriteBackupDetail always carry
                                    // entityType:0, so the other two branches are reached only
                                    // when the line read at start carries 1 or 2.
                                    if (entityTypeBackup == 0)
                                    {
                                        // Processing runs before the log line is written, so a
                                        // stop partway through a template leaves the previous line
                                        // as the restart point.
                                        ProcessReportContent(rt, periodId);
                                        WriteBackupDetail(periodId, rt.ReportTemplateId);

                                        if (IsMissingEntry(periodId, rt.ReportTemplateId))
                                        {
                                            RemoveLogEntries(periodId, rt.ReportTemplateId);
                                            ProcessReportContent(rt, periodId);
                                            WriteBackupDetail(periodId, rt.ReportTemplateId);
                                        }
                                    }
                                    else if (entityTypeBackup == 1)
                                    {
                                        WriteBackupDetail(periodId, rt.ReportTemplateId);
                                        if (IsMissingEntry(periodId, rt.ReportTemplateId))
                                        {
                                            RemoveLogEntries(periodId, rt.ReportTemplateId);
                                            ProcessReportContent(rt, periodId);
                                            WriteBackupDetail(periodId, rt.ReportTemplateId);
                                        }
                                    }
                                    else if (entityTypeBackup == 2)
                                    {
                                        // Here the template is reprocessed only when the log has
                                        // no record of this period or template. The flag then
                                        // drops to 0, so every later template takes the first
                                        // branch.
                                        if (IsMissingEntry(periodId, rt.ReportTemplateId))
                                        {
                                            RemoveLogEntries(periodId, rt.ReportTemplateId);
                                            ProcessReportContent(rt, periodId);
                                            WriteBackupDetail(periodId, rt.ReportTemplateId);
                                        }
                                        entityTypeBackup = 0;
                                    }
                                    latestTableIdBackup = rt.ReportTemplateId;
                                }
                            }
                        }
                        // Reset so the next period starts from its lowest template id rather than
                        // the restart point.
                        latestTableIdBackup = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Appends one resume line per call, so the file grows with every template handled; only
        /// its last line is read at start-up.
        /// </summary>
        private void WriteBackupDetail(int periodId, int reportTemplateId)
        {
            var filePath = HostingEnvironment.MapPath("~/App_Data/backup.txt");
            File.AppendAllLines(filePath, new[] { "latestPeriod:" + periodId + "-latestTableId:" + reportTemplateId + "-entityType:0" });
        }

        /// <summary>
        /// Returns true when no line mentions this period or no line mentions this template. The
        /// two lookups are independent, so they may be satisfied by different lines.
        /// </summary>
        private bool IsMissingEntry(int periodId, int reportTemplateId)
        {
            var fileLines = File.ReadAllLines(HostingEnvironment.MapPath("~/App_Data/backup.txt")).ToList();
            var periodExists = fileLines.LastOrDefault(a => a.Contains("latestPeriod:"+ periodId));
            var tableExists = fileLines.LastOrDefault(a => a.Contains("latestTableId:"+ reportTemplateId));
            return periodExists == null || tableExists == null;            
        }

        /// <summary>
        /// Drops every line that names both this period and this template, then recreates the file
        /// from the remaining lines in their original order.
        /// </summary>
        private void RemoveLogEntries(int periodId, int reportTemplateId)
        {
            var filePath = HostingEnvironment.MapPath("~/App_Data/backup.txt");
            
            var fileLines = File.ReadAllLines(filePath).ToList();
            fileLines.RemoveAll(a => a.Contains("latestPeriod" + ":" + periodId) && a.Contains("latestTableId" + ":" + reportTemplateId));                        
            
            File.Delete(filePath);
            File.WriteAllLines(filePath, fileLines);
        }

        /// <summary>
        /// Flattens the rows into one cell list and runs the transforms in this fixed order on
        /// those cell objects. It then stores the summary and rows on rc and writes CellsContent
        /// and Summary to the ReportContent rows with the same ReportTemplateId. A content with no
        /// cells is logged and left unsaved. Every cell needs a non-null Value, because each step
        /// calls Contains on it.
        /// </summary>
        private void ProcessReportContent(ReportContent rc, int periodId)
        {
            var reportRows = rc.ReportRows;
            var trs = reportRows.SelectMany(c => c.RowCells).ToList();
            if (!trs.Any())
            {
                Logger.WriteEntry($"ReportGeneratorService-ReformatValuesOfReportCell", $"ZalveDexPlus - ReportTeamplateId:{periodId}, Generation Error:There is no tr in reportcell. ReportTemplateId: {rc.ReportTemplateId}", null);
                return;
            }
            // A missing summary is replaced by a fresh one, so the steps below always receive a
            // non-null summary.
            var contentSummary = rc.ContentSummary ?? new ReportContentSummary();
            
            ExtractTreeAndNodeIds(trs, contentSummary);
            // Most steps below overwrite the whole value with a fixed token. The tokens written
            // from BlankCellValues onward contain none of the keys searched after them, so among
            // those steps the first one that matches a cell decides its final value.
            WrapCellValuesInTags(trs);
            ExtractTableId(trs, contentSummary);
            BlankCellValues(trs);
            ZeroCellValues(trs);
            NullifyCellValues(trs);
            FormatHeaderCells(trs);
            FormatFooterCells(trs);
            FormatSubtotalCells(trs);
            FormatTotalCells(trs);

            rc.UpdateSummary(contentSummary);
            rc.UpdateRows(reportRows);

            // This runs after UpdateSummary and UpdateRows, so the CellsContent and Summary read
            // here come after the cell edits.
            unitOfWork.UpdateFromQuery<ReportContent>(a => a.ReportTemplateId == rc.ReportTemplateId, x => new ReportContent
            {
                CellsContent = rc.CellsContent,
                Summary =rc.Summary
            });

            Logger.WriteEntry($"ReportGeneratorService-ReformatValuesOfReportCell", $"ZalveDexPlus - ReportTeamplateId:{periodId}, Generation Error:There is no tr in reportcell. ReportTemplateId: {rc.ReportTemplateId}", null);
        }

        /// <summary>
        /// Finds placeholders of the form {x_tree_node_s} and records each distinct tree and node
        /// id in first-seen order. Each placeholder in the cell text is replaced with
        /// &lt;x_node_s&gt;, and the rest of the text is kept. With no matches, both summary lists
        /// are set to empty.
        /// </summary>
        private void ExtractTreeAndNodeIds(List<TableTemplateCell> tds, ReportContentSummary contentSummary)
        {
            const string pattern = @"\{x_(.{1,12}?)_s\}";
            var cellContainingStaticV = tds.Where(a => Regex.IsMatch(a.Value, pattern)).ToList();
            var trees = new List<int>();
            var nodes = new List<int>();
            if (!cellContainingStaticV.Any())
            {
                if (contentSummary != null)
                {
                    contentSummary.Trees = trees;
                    contentSummary.Nodes = nodes;
                }

                return;
            }
            foreach (var td in cellContainingStaticV)
            {
                var cellValue = td.Value;
                //Record Tree and Node ids

                var allMatchResults = RegexHandler.FindMatches(cellValue, pattern);
                foreach (var eachMatch in allMatchResults)
                {
                    // Trace for "{x_3_17_s}": the text after the first '_' is "3_17_s}", and
                    // cutting at the next '_' gives tree "3". The text after the second '_' is
                    // "17_s}", and cutting gives node "17". A non-numeric part makes int.Parse
                    // throw.
                    var treeId = eachMatch.Substring(eachMatch.IndexOf("_", StringComparison.Ordinal) + 1);
                    treeId = treeId.Remove(treeId.IndexOf("_", StringComparison.Ordinal));
                    var nodeId = eachMatch.Substring(eachMatch.IndexOf("_", eachMatch.IndexOf("_", StringComparison.Ordinal) + 1, StringComparison.Ordinal) + 1);
                    nodeId = nodeId.Remove(nodeId.IndexOf("_", StringComparison.Ordinal));
                    var intTreeId = int.Parse(treeId);
                    var intNodeId = int.Parse(nodeId);
                    if (trees.All(a => a != intTreeId))
                    {
                        trees.Add(intTreeId);
                    }
                    if (nodes.All(e => e != intNodeId))
                    {
                        nodes.Add(intNodeId);
                    }
                    // The tree id is dropped from the cell text and kept only in the summary, so
                    // "{x_3_17_s}" becomes "<x_17_s>".
                    cellValue = cellValue.Replace(eachMatch,$"<x_{intNodeId}_s>");

                }
                td.Value = cellValue;
            }
            //Record the treeIds and NodeIds
            if (contentSummary != null)
            {
                contentSummary.Trees = trees;
                contentSummary.Nodes = nodes;
            }
        }

        /// <summary>
        /// Changes only cells whose ExtraParams mark them numeric. Every "1502" in the value is
        /// removed and the rest is wrapped, so "1502abc" becomes "&lt;v_abc&gt;".
        /// </summary>
        private void WrapCellValuesInTags(List<TableTemplateCell> trs)
        {
            const string subStr = "1502";
            var tds1502 = trs.Where(a => a.Value.Contains("1502") && a.ExtraParams != null && a.ExtraParams.DataType == CellDataTypes.Numeric).ToList();
            if (!tds1502.Any()) { return; }
            foreach (var td in tds1502)
            {                
                var value = td.Value.Replace(subStr, string.Empty);
                td.Value = "<v_"+ value + ">";
            }
        }

        /// <summary>
        /// Each matching cell is rewritten to &lt;v_ plus its third segment&gt;. The second segment
        /// of the first matching cell becomes the summary TableId, and if no cell matches, TableId
        /// is left as it was.
        /// </summary>
        private void ExtractTableId(List<TableTemplateCell> trs, ReportContentSummary contentSummary)
        {
            const string subStr = "table_defData";
            string tableId = string.Empty;
            var tds178 = trs.Where(a => a.Value.Contains(subStr)).ToList();
            if (!tds178.Any()) { return; }

            foreach (var td in tds178)
            {                
                var trimmedText = td.Value.Trim();
                // Takes the text after the first ':' minus its last character, then splits it on
                // ':'. Example: "{table_defData:a:T9:amount}" yields "a:T9:amount", so strs is
                // ["a","T9","amount"], the cell becomes "<v_amount>" and TableId becomes "T9".
                // Fewer than three segments makes strs[2] throw.
                var strs = trimmedText.Substring(trimmedText.IndexOf(":", StringComparison.Ordinal) + 1, trimmedText.Length - trimmedText.IndexOf(":", StringComparison.Ordinal) - 2).Split(':');
                var value = strs[2];
                if (string.IsNullOrWhiteSpace(tableId))
                {
                    tableId = strs[1];
                }
                td.Value = "<v_" + value + ">";

            }
            if (contentSummary != null)
            {
                contentSummary.TableId = tableId;
            }
        }
        /// <summary>
        /// Replaces the whole value of every cell containing the key with one fixed token, not just
        /// the matched part; the steps that follow work the same way.
        /// </summary>
        private void BlankCellValues(List<TableTemplateCell> trs)
        {
            const string subStr = "tableTitleName";
            var tds1789 = trs.Where(a => a.Value.Contains(subStr)).ToList();
            if (!tds1789.Any()) { return; }
            foreach (var td in tds1789)
            {                
                td.Value = "<v_mvn_name>";
            }
        }

        /// <summary>
        /// Three passes run in turn, and no token written here contains a later key, so a cell is
        /// set only by the first pass that matches it. Matching is case-sensitive, so "unitcode" is
        /// not caught.
        /// </summary>
        private void FormatTotalCells(List<TableTemplateCell> trs)
        {            
            const string subStr = "UnitCode";
            var tds = trs.Where(a => a.Value.Contains(subStr)).ToList();
            foreach (var td in tds)
            {                
                td.Value = "<v_brn_code_2>";
            }

            const string subStrTotal2 = "total_code_1";
            var tdsTotal2 = trs.Where(a => a.Value.Contains(subStrTotal2)).ToList();
            foreach (var td in tdsTotal2)
            {
                td.Value = "<v_total_code_1>";
            }

            const string subStrTotal3 = "total_code_2";
            var tdsTotal3 = trs.Where(a => a.Value.Contains(subStrTotal3)).ToList();
            foreach (var td in tdsTotal3)
            {
                td.Value = "<v_total_code_2>";
            }
        }

        /// <summary>
        /// The token written here does not contain "&lt;v_tbl_2&gt;", so NullifyCellValues, which
        /// runs next, leaves these cells alone.
        /// </summary>
        private void ZeroCellValues(List<TableTemplateCell> trs)
        {
            const string subStr = "ChildTable";
            var tds1801 = trs.Where(a => a.Value.Contains(subStr)).ToList();
            if (!tds1801.Any()) { return; }
            foreach (var td in tds1801)
            {                
                td.Value = "<v_child_tbl_2>";
            }
        }

        /// <summary>
        /// Matches cells whose value holds the literal token &lt;v_tbl_2&gt; and replaces the whole
        /// value with a different token.
        /// </summary>
        private void NullifyCellValues(List<TableTemplateCell> trs)
        {
            const string subStr9001 = "<v_tbl_2>";
            var tds1801And9001 = trs.Where(a => a.Value.Contains(subStr9001)).ToList();
            if (!tds1801And9001.Any()) { return; }
            foreach (var td in tds1801And9001)
            {                
                    td.Value = "<v_tbl_src>";
            }           
        }

        /// <summary>
        /// node_unique_code is checked before node_name. Cells with _dimName are settled here,
        /// before FormatFooterCells looks for the broader dimName.
        /// </summary>
        private void FormatHeaderCells(List<TableTemplateCell> trs)
        {
            const string subStr9041 = "node_unique_code";
            var tds9041 = trs.Where(a => a.Value.Contains(subStr9041)).ToList();
            foreach (var td in tds9041)
            {                
                    td.Value = "<v_node_code_2>";
            }

            const string subStr9042 = "node_name";
            var tds9042 = trs.Where(a => a.Value.Contains(subStr9042)).ToList();
            foreach (var td in tds9042)
            {                
                    td.Value = "<v_node_title>";
            }

            const string subStr9043 = "_dimName";
            var tds9043 = trs.Where(a => a.Value.Contains(subStr9043)).ToList();
            foreach (var td in tds9043)
            {                
                td.Value = "<v_node_titleTh>";
            }
        }

        private void FormatFooterCells(List<TableTemplateCell> trs)
        {
            // This would also match _dimName cells, but FormatHeaderCells has already turned those
            // into a token without this key. dimEngName does not contain dimName, so those cells
            // fall to the next pass.
            const string subStr2 = "dimName";            
            var tds4 = trs.Where(a => a.Value.Contains(subStr2)).ToList();
            if (tds4.Any())
            {
                foreach (var td in tds4)
                {                    
                    td.Value = "<v_node_titleTh>";
                }
            }

            const string subStr4 = "dimEngName";            
            var tds5 = trs.Where(a => a.Value.Contains(subStr4)).ToList();
            if (tds5.Any())
            {
                foreach (var td in tds5)
                {                    
                        td.Value = "<v_node_titleEng>";

                }
            }

            const string subStr6 = "footer_code";
            var tds6 = trs.Where(a => a.Value.Contains(subStr6)).ToList();
            foreach (var td in tds6)
            {
                td.Value = "<v_footer_code>";
            }
        }

        /// <summary>
        /// Any value containing inflationFactorEng also contains inflationFactor. The first pass
        /// therefore already turns those cells into the same token, which the second pass no longer
        /// matches.
        /// </summary>
        private void FormatSubtotalCells(List<TableTemplateCell> trs)
        {
            const string subStr = "inflationFactor";
            const string newSubStr = "inflationFactorEng";
            var tds = trs.Where(a => a.Value.Contains(subStr)).ToList();            
            if (tds.Any())
            {                
                foreach (var td in tds)
                {                    
                        td.Value = "<v_inf_titleEng>";
                }
            }

            var tds2 = trs.Where(a => a.Value.Contains(newSubStr)).ToList();
            if (tds2.Any())
            {
                foreach (var td in tds2)
                {                    
                        td.Value = "<v_inf_titleEng>";
                }
            }

            const string thirdSubStr = "subtotal_code";
            var tds3 = trs.Where(a => a.Value.Contains(thirdSubStr)).ToList();
            foreach (var td in tds3)
            {
                td.Value = "<v_subtotal_code>";
            }
        }
    }
}
