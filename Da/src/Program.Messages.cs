/*
 * Defines three cases of the partial Msg message type and structural equality across all of its
 * cases. Each case class passes a fixed integer tag to the Msg base constructor and stores its
 * payload in internal readonly fields. Equals(Msg) first requires both messages to have the same
 * tag, then switches on that tag, casts both sides to the matching case class and compares that
 * case's fields. Equals(object) forwards to Equals(Msg), so both overloads give the same result.
 */
using System;
using Controls;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
namespace Da;
public static partial class Program
{
    public partial class Msg
    {
        /// <summary>
        /// Message case with tag 4 that carries a message meant for the Da.DatasetManagement
        /// message type, so it can travel through Program's own message type.
        /// </summary>
        public class DatasetManagement : Msg
        {
            /// <summary>
            /// Read directly by arm 4 of Equals, which compares it with the other message's payload
            /// through its own Equals.
            /// </summary>
            internal readonly Da.DatasetManagement.Msg item;
            /// <summary>
            /// The tag 4 passed to the base must match arm 4 of the switch in Equals. With any
            /// other tag, the switch would cast this object to a different case class.
            /// </summary>
            internal DatasetManagement(Da.DatasetManagement.Msg item) : base(4)
            {
                // Set once here, because the field is readonly.
                this.item = item;
            }
            /// <summary>
            /// Public read-only view of the payload; the setter stays internal to the constructor.
            /// </summary>
            public Da.DatasetManagement.Msg Item => item;
        }
        /// <summary>
        /// Message case with tag 5 that carries a single string payload.
        /// </summary>
        public class NewVersionDetected : Msg
        {
            /// <summary>
            /// Compared with string.Equals, so two null payloads are equal, and a null payload
            /// never equals a non-null one.
            /// </summary>
            internal readonly string item;
            /// <summary>
            /// Tag 5 ties this class to arm 5 of Equals. Changing one without the other makes the
            /// cast in that arm throw or compare the wrong fields.
            /// </summary>
            internal NewVersionDetected(string item) : base(5)
            {
                this.item = item;
            }
            /// <summary>
            /// Exposes the payload string as given, with no null check.
            /// </summary>
            public string Item => item;
        }
        public partial class GoToVersionsWebpage : Msg
        {
            /// <summary>
            /// Only this flag takes part in equality for tag 6. Two GoToVersionsWebpage messages
            /// are equal exactly when both flags are true or both are false.
            /// </summary>
            internal readonly bool _highlightCurrentVersion;
            /// <summary>
            /// Tag 6 must stay in step with arm 6 of Equals.
            /// </summary>
            internal GoToVersionsWebpage(bool _highlightCurrentVersion) : base(6)
            {
                // Stored as passed; no other state is kept for this case.
                this._highlightCurrentVersion = _highlightCurrentVersion;
            }
        }
    }
    public partial class Msg : IEquatable<Msg>, System.Collections.IStructuralEquatable
    {
        /// <summary>
        /// Two messages are equal only when their tags match and the arm for that tag finds all
        /// compared fields equal. In multi-field arms, &amp;&amp; stops at the first difference:
        /// for tag 62, SetNodeExpansion(a, b) against SetNodeExpansion(a, c) compares item1, then
        /// returns false on item2. Fields compared with GenericEqualityERIntrinsic use F#
        /// structural equality, where NaN equals NaN, so the result stays reflexive. Any tag
        /// without an arm falls to the default and returns true once the tags match. A field added
        /// to such a case is therefore ignored by equality unless it gets its own arm.
        /// </summary>
        public bool Equals(Msg obj) => this == null ? obj == null : obj != null && _tag == obj._tag && Tag switch
        {
            4 => ((DatasetManagement)this).item.Equals(((DatasetManagement)obj).item),
            5 => string.Equals(((NewVersionDetected)this).item, ((NewVersionDetected)obj).item),
            6 => ((GoToVersionsWebpage)this)._highlightCurrentVersion == ((GoToVersionsWebpage)obj)._highlightCurrentVersion,
            7 => string.Equals(((GoToUrl)this)._url, ((GoToUrl)obj)._url),
            8 => ((DatasetInitialized)this).item1 == ((DatasetInitialized)obj).item1 && ((DatasetInitialized)this).item2 == ((DatasetInitialized)obj).item2 && string.Equals(((DatasetInitialized)this).item3, ((DatasetInitialized)obj).item3) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((DatasetInitialized)this).item4, ((DatasetInitialized)obj).item4) && ((DatasetInitialized)this).item5.Equals(((DatasetInitialized)obj).item5) && ((DatasetInitialized)this).item6.Equals(((DatasetInitialized)obj).item6),
            9 => ((CancelDatasetProcessing)this).item.Equals(((CancelDatasetProcessing)obj).item),
            10 => LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((SelectTimelineNode)this).item, ((SelectTimelineNode)obj).item),
            11 => LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((SelectActivity)this).item, ((SelectActivity)obj).item),
            12 => LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((FindActivity)this).item, ((FindActivity)obj).item),
            13 => ((SelectScreen)this).item.Equals(((SelectScreen)obj).item),
            14 => ((GoToReportSectionIdx)this).item == ((GoToReportSectionIdx)obj).item,
            15 => ((GoToReportSection)this).item == ((GoToReportSection)obj).item,
            16 => ((GoToPeriodDetail)this).item == ((GoToPeriodDetail)obj).item,
            17 => ((GoToPeriodOverview)this).item == ((GoToPeriodOverview)obj).item,
            18 => ((GoToPeriodCumAccel)this).item == ((GoToPeriodCumAccel)obj).item,
            20 => ((SetProjectFinishChartSeriesMode)this).item == ((SetProjectFinishChartSeriesMode)obj).item,
            21 => ((SetProjectFinishChartXAxisMode)this).item == ((SetProjectFinishChartXAxisMode)obj).item,
            22 => ((SetCumAccelChartSeriesMode)this).item == ((SetCumAccelChartSeriesMode)obj).item,
            23 => ((SetCumAccelChartXAxisMode)this).item == ((SetCumAccelChartXAxisMode)obj).item,
            24 => ((SetProjectRemDurChartSeriesMode)this).item == ((SetProjectRemDurChartSeriesMode)obj).item,
            25 => ((SetProjectRemDurChartXAxisMode)this).item == ((SetProjectRemDurChartXAxisMode)obj).item,
            26 => ((ActivityTimeSeriesReordered)this).item.Equals(((ActivityTimeSeriesReordered)obj).item),
            27 => ((AddActivityTimeSeries)this).item == ((AddActivityTimeSeries)obj).item,
            28 => ((RemoveActivityTimeSeries)this).item == ((RemoveActivityTimeSeries)obj).item,
            29 => ((ForwardArrowsAnalysisMessage)this).item.Equals(((ForwardArrowsAnalysisMessage)obj).item),
            30 => ((ForwardArrowsAnalysisAsyncMessage)this).item.Equals(((ForwardArrowsAnalysisAsyncMessage)obj).item),
            34 => ((OnReportExportComplete)this).item.Equals(((OnReportExportComplete)obj).item),
            37 => LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((GanttSelectRow)this).item, ((GanttSelectRow)obj).item),
            40 => ((GanttChangeSelectedActivitySubView)this).item == ((GanttChangeSelectedActivitySubView)obj).item,
            41 => ((SetGanttLock)this).item == ((SetGanttLock)obj).item,
            42 => ((SetGanttSortField)this).item.Equals(((SetGanttSortField)obj).item),
            43 => ((SetGanttSortFieldIsAscending)this).item == ((SetGanttSortFieldIsAscending)obj).item,
            44 => ((SetGanttIsGroupedByWbs)this).item == ((SetGanttIsGroupedByWbs)obj).item,
            45 => ((SetGanttIsFilteringEnabled)this).item == ((SetGanttIsFilteringEnabled)obj).item,
            46 => ((SetGanttMustAllFiltersMatch)this).item == ((SetGanttMustAllFiltersMatch)obj).item,
            47 => ((SetGanttFilterIsActive)this).item1.Equals(((SetGanttFilterIsActive)obj).item1) && ((SetGanttFilterIsActive)this).item2 == ((SetGanttFilterIsActive)obj).item2,
            48 => ((SetGanttShowExceptionLines)this).item == ((SetGanttShowExceptionLines)obj).item,
            54 => ((OnGanttExportComplete)this).item.Equals(((OnGanttExportComplete)obj).item),
            57 => ((SetLabelsMode)this).item.Equals(((SetLabelsMode)obj).item),
            58 => ((SetColorsMode)this).item.Equals(((SetColorsMode)obj).item),
            59 => ((SetIsLegendPaneExpanded)this).item == ((SetIsLegendPaneExpanded)obj).item,
            60 => ((SetPartitionScheme)this).item.Equals(((SetPartitionScheme)obj).item),
            61 => ((SetShowDelayAnnotations)this).item == ((SetShowDelayAnnotations)obj).item,
            62 => ((SetNodeExpansion)this).item1 == ((SetNodeExpansion)obj).item1 && ((SetNodeExpansion)this).item2 == ((SetNodeExpansion)obj).item2,
            63 => ((SetIsFindActive)this)._isActive == ((SetIsFindActive)obj)._isActive && ((SetIsFindActive)this)._openSearchAutomatically == ((SetIsFindActive)obj)._openSearchAutomatically,
            64 => LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((SetActivityToFind)this).item1, ((SetActivityToFind)obj).item1) && ((SetActivityToFind)this)._focusOnActivity == ((SetActivityToFind)obj)._focusOnActivity,
            65 => ((SetTargetActivityView)this).item.Equals(((SetTargetActivityView)obj).item),
            67 => ((EditNearCritical)this).item.Equals(((EditNearCritical)obj).item),
            74 => ((UpdatePanes)this).item1.Equals(((UpdatePanes)obj).item1) && string.Equals(((UpdatePanes)this)._setting, ((UpdatePanes)obj)._setting) && ((UpdatePanes)this)._state.Equals(((UpdatePanes)obj)._state),
            75 => LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((UpdateGanttColumns)this).item, ((UpdateGanttColumns)obj).item),
            76 => ((ReanalysisCompletedAfterTargetChanged)this).item1.Equals(((ReanalysisCompletedAfterTargetChanged)obj).item1) && ((ReanalysisCompletedAfterTargetChanged)this).item2.Equals(((ReanalysisCompletedAfterTargetChanged)obj).item2),
            77 => ((ReanalysisCompletedAfterNearCriticalEdit)this).item1.Equals(((ReanalysisCompletedAfterNearCriticalEdit)obj).item1) && ((ReanalysisCompletedAfterNearCriticalEdit)this).item2.Equals(((ReanalysisCompletedAfterNearCriticalEdit)obj).item2),
            78 => ((ReanalysisCompletedAfterAnalysisSettingsUpdated)this).item1.Equals(((ReanalysisCompletedAfterAnalysisSettingsUpdated)obj).item1) && ((ReanalysisCompletedAfterAnalysisSettingsUpdated)this).item2.Equals(((ReanalysisCompletedAfterAnalysisSettingsUpdated)obj).item2),
            79 => ((SelectNetworkNode)this).item1.Equals(((SelectNetworkNode)obj).item1) && ((SelectNetworkNode)this).item2 == ((SelectNetworkNode)obj).item2,
            80 => LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((SetAnnotationPages)this).item, ((SetAnnotationPages)obj).item),
            83 => LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((GoToNetworkActivity)this).item, ((GoToNetworkActivity)obj).item),
            84 => LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((GoToGanttActivity)this).item1, ((GoToGanttActivity)obj).item1) && ((GoToGanttActivity)this)._focusBehvaior.Equals(((GoToGanttActivity)obj)._focusBehvaior),
            85 => ((ChangeRevisionSortKey)this).item1.Equals(((ChangeRevisionSortKey)obj).item1) && ((ChangeRevisionSortKey)this)._keyNumber == ((ChangeRevisionSortKey)obj)._keyNumber && ((ChangeRevisionSortKey)this).item3.Equals(((ChangeRevisionSortKey)obj).item3),
            86 => ((ChangeRevisionSortKeyDirection)this).item1.Equals(((ChangeRevisionSortKeyDirection)obj).item1) && ((ChangeRevisionSortKeyDirection)this)._keyNumber == ((ChangeRevisionSortKeyDirection)obj)._keyNumber && ((ChangeRevisionSortKeyDirection)this).item3.Equals(((ChangeRevisionSortKeyDirection)obj).item3),
            91 => LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((ErrorOccurred)this).item, ((ErrorOccurred)obj).item),
            92 => LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((CompoundMsg)this).item, ((CompoundMsg)obj).item),
            _ => true
        };
        /// <summary>
        /// A non-Msg argument turns into null through the as cast, so Equals(Msg) returns false.
        /// Because the method is sealed, case classes cannot replace this forwarding with their own
        /// object equality.
        /// </summary>
        public sealed override bool Equals(object obj) => Equals(obj as Msg);
    }
}
