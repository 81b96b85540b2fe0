/*
 * Builds one of three fixed tables of PeriodCopyDependency entries. Each entry names a PeriodItems
 * member by its int value, its enum name and its FaName resource title, and may list other item
 * ids under CheckDependent and UncheckDependent. GetPeriodCopyDependency is the only public entry
 * point: it chooses a table from the company type and the isRoot flag and calls one of three
 * private builders. Each builder creates a new list and new entries on every call, so callers
 * share no state and no call order is needed.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using Domino.Utility.Extensions;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// The class has no fields, and each table exists only as a return value. Editing one builder's
    /// literal therefore changes only the callers that reach that branch of
    /// GetPeriodCopyDependency.
    /// </summary>
    public static class PeriodCopy
    {
        /// <summary>
        /// This is the table for any company type other than Company, whatever isRoot is. It has 13
        /// entries, and TargetJalasi, TargetMiladi, Trend and Weighting appear only here. Weighting
        /// and QualityAssessment set neither dependency list, so those properties keep the type's
        /// default value. Callers that read the lists must cope with that default.
        /// </summary>
        private static List<PeriodCopyDependency> PeriodCopyDependency()
        {
            // Every entry is filled the same way. Id is the enum's int value. Code is its
            // ToString() name, so PeriodItems.Qv gives "Qv". Title comes from
            // GetResourceField().FaName, which is looked up again each time this list is built.
            // List order is the written order, because List keeps insertion order.
            return new List<PeriodCopyDependency>
               {
                   new PeriodCopyDependency
                   {
                       // The six entries from TargetJalasi to ReverseTrend carry the same
                       // CheckDependent pair: CostDeviationFromTarget and
                       // TimePhysicalCompletionFromTarget. A relation is written on both sides as
                       // separate literals. For example, BrandFactor's CheckDependent names
                       // TechnicalAssessment, and TechnicalAssessment's UncheckDependent names
                       // BrandFactor. Nothing derives one side from the other, so adding or
                       // removing a dependency means editing both entries by hand.
                       Id=(int)PeriodItems.TargetJalasi, Code = PeriodItems.TargetJalasi.ToString(), Title=((PeriodItems.TargetJalasi).GetResourceField().FaName), CheckDependent =new List<int>{(int)PeriodItems.CostDeviationFromTarget,(int)PeriodItems.TimePhysicalCompletionFromTarget}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.TargetMiladi, Code = PeriodItems.TargetMiladi.ToString(), Title=((PeriodItems.TargetMiladi).GetResourceField().FaName), CheckDependent =new List<int>{(int)PeriodItems.CostDeviationFromTarget,(int)PeriodItems.TimePhysicalCompletionFromTarget}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.Achievement, Code = PeriodItems.Achievement.ToString(), Title=((PeriodItems.Achievement).GetResourceField().FaName), CheckDependent =new List<int>{(int)PeriodItems.CostDeviationFromTarget,(int)PeriodItems.TimePhysicalCompletionFromTarget}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.Qv, Code = PeriodItems.Qv.ToString(), Title=((PeriodItems.Qv).GetResourceField().FaName), CheckDependent =new List<int>{(int)PeriodItems.CostDeviationFromTarget,(int)PeriodItems.TimePhysicalCompletionFromTarget}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.Trend, Code = PeriodItems.Trend.ToString(), Title=((PeriodItems.Trend).GetResourceField().FaName), CheckDependent =new List<int>{(int)PeriodItems.CostDeviationFromTarget,(int)PeriodItems.TimePhysicalCompletionFromTarget}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.ReverseTrend, Code = PeriodItems.ReverseTrend.ToString(), Title=((PeriodItems.ReverseTrend).GetResourceField().FaName), CheckDependent =new List<int>{(int)PeriodItems.CostDeviationFromTarget,(int)PeriodItems.TimePhysicalCompletionFromTarget}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.Weighting, Code = PeriodItems.Weighting.ToString(), Title=((PeriodItems.Weighting).GetResourceField().FaName)
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.TechnicalAssessment, Code = PeriodItems.TechnicalAssessment.ToString(), Title=((PeriodItems.TechnicalAssessment).GetResourceField().FaName), UncheckDependent=new List<int>{(int)PeriodItems.BrandFactor,(int)PeriodItems.ImportancCoefficientOfTechnicalObstacle}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.BrandFactor, Code = PeriodItems.BrandFactor.ToString(), Title=((PeriodItems.BrandFactor).GetResourceField().FaName), CheckDependent=new List<int>{(int)PeriodItems.TechnicalAssessment}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.ImportancCoefficientOfTechnicalObstacle, Code = PeriodItems.ImportancCoefficientOfTechnicalObstacle.ToString(), Title=((PeriodItems.ImportancCoefficientOfTechnicalObstacle).GetResourceField().FaName), CheckDependent=new List<int>{(int)PeriodItems.TechnicalAssessment}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.CostDeviationFromTarget, Code = PeriodItems.CostDeviationFromTarget.ToString(), Title=((PeriodItems.CostDeviationFromTarget).GetResourceField().FaName), UncheckDependent=new List<int>{(int)PeriodItems.TargetJalasi,(int)PeriodItems.Achievement,(int)PeriodItems.Qv,(int)PeriodItems.Trend,(int)PeriodItems.ReverseTrend}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.TimePhysicalCompletionFromTarget, Code = PeriodItems.TimePhysicalCompletionFromTarget.ToString(), Title=((PeriodItems.TimePhysicalCompletionFromTarget).GetResourceField().FaName), UncheckDependent=new List<int>{(int)PeriodItems.TargetJalasi,(int)PeriodItems.Achievement,(int)PeriodItems.Qv,(int)PeriodItems.Trend,(int)PeriodItems.ReverseTrend}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.QualityAssessment, Code = PeriodItems.QualityAssessment.ToString(), Title=((PeriodItems.QualityAssessment).GetResourceField().FaName)
                   },
               };
        }

        /// <summary>
        /// This is the table for CompanyType.Company when isRoot is false. It has 12 entries. It
        /// drops the Target items, Trend and Weighting, and adds ExpectedCompletionTrend,
        /// TimeItemToExpectedCompletion and CounterReportItems. Here Qv depends only on
        /// CostDeviationFromTarget. To match, TimePhysicalCompletionFromTarget's UncheckDependent
        /// leaves Qv out, while CostDeviationFromTarget's includes it.
        /// </summary>
        private static List<PeriodCopyDependency> PeriodCopyDependency_Child()
        {
            // The list starts empty and is filled only by the single AddRange below. The result
            // holds the same entries in the same order as returning the literal directly.
            List<PeriodCopyDependency> list = new List<PeriodCopyDependency>();
            // AddRange copies the references from this temporary list into the list above, and the
            // temporary list is then dropped. The entries are not copied.
            list.AddRange(new List<PeriodCopyDependency>
                         {
                   new PeriodCopyDependency
                   {
                       // ExpectedCompletionTrend's CheckDependent has three ids, and one of them
                       // is TimeItemToExpectedCompletion. TimeItemToExpectedCompletion's
                       // UncheckDependent names ExpectedCompletionTrend in return. In this table
                       // that pair is the only link between those two items. CounterReportItems
                       // and QualityAssessment set no lists here.
                       Id=(int)PeriodItems.Achievement, Code = PeriodItems.Achievement.ToString(), Title=((PeriodItems.Achievement).GetResourceField().FaName), CheckDependent =new List<int>{(int)PeriodItems.CostDeviationFromTarget,(int)PeriodItems.TimePhysicalCompletionFromTarget}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.ExpectedCompletionTrend, Code = PeriodItems.ExpectedCompletionTrend.ToString(), Title=((PeriodItems.ExpectedCompletionTrend).GetResourceField().FaName), CheckDependent =new List<int>{(int)PeriodItems.TimeItemToExpectedCompletion,(int)PeriodItems.CostDeviationFromTarget,(int)PeriodItems.TimePhysicalCompletionFromTarget}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.TimeItemToExpectedCompletion, Code = PeriodItems.TimeItemToExpectedCompletion.ToString(), Title=((PeriodItems.TimeItemToExpectedCompletion).GetResourceField().FaName), UncheckDependent=new List<int>{(int)PeriodItems.ExpectedCompletionTrend}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.Qv, Code = PeriodItems.Qv.ToString(), Title=((PeriodItems.Qv).GetResourceField().FaName), CheckDependent =new List<int>{(int)PeriodItems.CostDeviationFromTarget}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.ReverseTrend, Code = PeriodItems.ReverseTrend.ToString(), Title = (PeriodItems.ReverseTrend).GetResourceField().FaName, CheckDependent =new List<int>{(int)PeriodItems.CostDeviationFromTarget,(int)PeriodItems.TimePhysicalCompletionFromTarget}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.CounterReportItems, Code = PeriodItems.CounterReportItems.ToString(), Title=((PeriodItems.CounterReportItems).GetResourceField().FaName)
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.CostDeviationFromTarget, Code = PeriodItems.CostDeviationFromTarget.ToString(), Title=((PeriodItems.CostDeviationFromTarget).GetResourceField().FaName), UncheckDependent=new List<int>{(int)PeriodItems.ExpectedCompletionTrend,(int)PeriodItems.ReverseTrend,(int)PeriodItems.Achievement,(int)PeriodItems.Qv}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.TimePhysicalCompletionFromTarget, Code = PeriodItems.TimePhysicalCompletionFromTarget.ToString(), Title=((PeriodItems.TimePhysicalCompletionFromTarget).GetResourceField().FaName), UncheckDependent=new List<int>{(int)PeriodItems.ExpectedCompletionTrend,(int)PeriodItems.ReverseTrend,(int)PeriodItems.Achievement}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.QualityAssessment, Code = PeriodItems.QualityAssessment.ToString(), Title=((PeriodItems.QualityAssessment).GetResourceField().FaName)
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.TechnicalAssessment, Code = PeriodItems.TechnicalAssessment.ToString(), Title=((PeriodItems.TechnicalAssessment).GetResourceField().FaName), UncheckDependent=new List<int>{(int)PeriodItems.BrandFactor,(int)PeriodItems.ImportancCoefficientOfTechnicalObstacle}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.BrandFactor, Code = PeriodItems.BrandFactor.ToString(), Title=((PeriodItems.BrandFactor).GetResourceField().FaName), CheckDependent=new List<int>{(int)PeriodItems.TechnicalAssessment}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.ImportancCoefficientOfTechnicalObstacle, Code = PeriodItems.ImportancCoefficientOfTechnicalObstacle.ToString(), Title=((PeriodItems.ImportancCoefficientOfTechnicalObstacle).GetResourceField().FaName), CheckDependent=new List<int>{(int)PeriodItems.TechnicalAssessment}
                   },
                   });
            // The caller gets a list built just for this call, so adding, removing or changing
            // entries does not affect later calls.
            return list;
        }

        /// <summary>
        /// This is the table for CompanyType.Company when isRoot is true. It also has 12 entries.
        /// It is the Child table without QualityAssessment and with TimeToCompleteItem added. The
        /// Child links are kept, and TimeToCompleteItem is added to many CheckDependent lists. For
        /// example, Qv's CheckDependent here is CostDeviationFromTarget plus TimeToCompleteItem.
        /// </summary>
        private static List<PeriodCopyDependency> PeriodCopyDependency_Guide()
        {
            // TimeToCompleteItem appears in the CheckDependent of eight entries: Achievement,
            // ExpectedCompletionTrend, TimeItemToExpectedCompletion, Qv, ReverseTrend,
            // CounterReportItems, CostDeviationFromTarget and TimePhysicalCompletionFromTarget.
            // TimeToCompleteItem's own UncheckDependent lists exactly those eight.
            // TechnicalAssessment, BrandFactor and ImportancCoefficientOfTechnicalObstacle are not
            // tied to it.
            return new List<PeriodCopyDependency>
               {
                   new PeriodCopyDependency
                   {
                       // Achievement now lists three ids: the two deviation items and
                       // TimeToCompleteItem. In this table, TimeItemToExpectedCompletion,
                       // CostDeviationFromTarget and TimePhysicalCompletionFromTarget each set
                       // both CheckDependent and UncheckDependent, so an entry can appear on
                       // either side of different relations.
                       Id=(int)PeriodItems.Achievement, Code = PeriodItems.Achievement.ToString(), Title=((PeriodItems.Achievement).GetResourceField().FaName), CheckDependent =new List<int>{(int)PeriodItems.CostDeviationFromTarget,(int)PeriodItems.TimePhysicalCompletionFromTarget,(int)PeriodItems.TimeToCompleteItem}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.ExpectedCompletionTrend,
                       Code = PeriodItems.ExpectedCompletionTrend.ToString(),
                       Title=((PeriodItems.ExpectedCompletionTrend).GetResourceField().FaName),
                       CheckDependent =new List<int>{(int)PeriodItems.TimeItemToExpectedCompletion,(int)PeriodItems.CostDeviationFromTarget,(int)PeriodItems.TimePhysicalCompletionFromTarget,(int)PeriodItems.TimeToCompleteItem},
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.TimeItemToExpectedCompletion, Code = PeriodItems.TimeItemToExpectedCompletion.ToString(), Title=((PeriodItems.TimeItemToExpectedCompletion).GetResourceField().FaName), CheckDependent =new List<int>{(int)PeriodItems.TimeToCompleteItem}, UncheckDependent=new List<int>{(int)PeriodItems.ExpectedCompletionTrend}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.Qv, Code = PeriodItems.Qv.ToString(), Title=((PeriodItems.Qv).GetResourceField().FaName), CheckDependent =new List<int>{(int)PeriodItems.CostDeviationFromTarget,(int)PeriodItems.TimeToCompleteItem}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.ReverseTrend, Code = PeriodItems.ReverseTrend.ToString(), Title = (PeriodItems.ReverseTrend).GetResourceField().FaName, CheckDependent =new List<int>{(int)PeriodItems.CostDeviationFromTarget,(int)PeriodItems.TimePhysicalCompletionFromTarget,(int)PeriodItems.TimeToCompleteItem}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.CounterReportItems, Code = PeriodItems.CounterReportItems.ToString(), Title=((PeriodItems.CounterReportItems).GetResourceField().FaName), CheckDependent =new List<int>{(int)PeriodItems.TimeToCompleteItem}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.CostDeviationFromTarget, Code = PeriodItems.CostDeviationFromTarget.ToString(), Title=((PeriodItems.CostDeviationFromTarget).GetResourceField().FaName), CheckDependent =new List<int>{(int)PeriodItems.TimeToCompleteItem}, UncheckDependent=new List<int>{(int)PeriodItems.ExpectedCompletionTrend,(int)PeriodItems.ReverseTrend,(int)PeriodItems.Achievement,(int)PeriodItems.Qv}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.TimePhysicalCompletionFromTarget, Code = PeriodItems.TimePhysicalCompletionFromTarget.ToString(), Title=((PeriodItems.TimePhysicalCompletionFromTarget).GetResourceField().FaName), CheckDependent =new List<int>{(int)PeriodItems.TimeToCompleteItem}, UncheckDependent=new List<int>{(int)PeriodItems.ExpectedCompletionTrend,(int)PeriodItems.ReverseTrend,(int)PeriodItems.Achievement}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.TimeToCompleteItem, Code = PeriodItems.TimeToCompleteItem.ToString(), Title=((PeriodItems.TimeToCompleteItem).GetResourceField().FaName), UncheckDependent=new List<int>{(int)PeriodItems.Achievement,(int)PeriodItems.Qv,(int)PeriodItems.ReverseTrend,(int)PeriodItems.TimeItemToExpectedCompletion,(int)PeriodItems.ExpectedCompletionTrend,(int)PeriodItems.CounterReportItems,(int)PeriodItems.CostDeviationFromTarget,(int)PeriodItems.TimePhysicalCompletionFromTarget}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.TechnicalAssessment, Code = PeriodItems.TechnicalAssessment.ToString(), Title=((PeriodItems.TechnicalAssessment).GetResourceField().FaName), UncheckDependent=new List<int>{(int)PeriodItems.BrandFactor,(int)PeriodItems.ImportancCoefficientOfTechnicalObstacle}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.BrandFactor, Code = PeriodItems.BrandFactor.ToString(), Title=((PeriodItems.BrandFactor).GetResourceField().FaName), CheckDependent=new List<int>{(int)PeriodItems.TechnicalAssessment}
                   },
                   new PeriodCopyDependency
                   {
                       Id=(int)PeriodItems.ImportancCoefficientOfTechnicalObstacle, Code = PeriodItems.ImportancCoefficientOfTechnicalObstacle.ToString(), Title=((PeriodItems.ImportancCoefficientOfTechnicalObstacle).GetResourceField().FaName), CheckDependent=new List<int>{(int)PeriodItems.TechnicalAssessment}
                   },
               };
        }

        /// <summary>
        /// The company type is tested first, so isRoot matters only for CompanyType.Company.
        /// Tracing the inputs: (Company, true) fails the first test, skips the !isRoot branch and
        /// returns the Guide table. (Company, false) returns the Child table. Any other type with
        /// either flag value returns the first table. Every path returns a newly built list, never
        /// null.
        /// </summary>
        public static List<PeriodCopyDependency> GetPeriodCopyDependency(CompanyType companyType, bool isRoot)
        {
            //آمار
            if (companyType != CompanyType.Company)
            {
                // Non-Company types all share this table. Adding a new CompanyType member sends it
                // here unless a branch is added above.
                return PeriodCopyDependency();
            }
            //شرکت
            else if (!isRoot)
            {
                // A Company that is not the root gets the Child table, which has no
                // TimeToCompleteItem entry or dependency ids.
                return PeriodCopyDependency_Child();
            }
            //راهبر
            else
            {
                // This is the root Company case, the only branch whose table includes
                // TimeToCompleteItem and its dependencies.
                return PeriodCopyDependency_Guide();
            }
        }
    }
}
