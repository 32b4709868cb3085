using System;
using Da.Shared;
using Elmish.WPF;
using Microsoft.FSharp.Collections;

namespace Da
{
    public static partial class Program
    {
        /// <summary>
        /// The bindings of the timeline's revision lists' sort keys: for each kind of revision the
        /// labels of the keys it can be sorted by, and for each of its sort levels the chosen key's
        /// index in them and whether it sorts ascending. Setting either changes that level.
        /// </summary>
        internal static FSharpList<Binding<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, Msg>> revisionSortKeyBindings<M, D>() =>
            ListModule.OfArray(new Binding<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, Msg>[]
            {
                Binding.oneWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, string[], Msg>(new NetworkRevisedKeyLabelsGetter<M, D>()).Invoke("NetworkKeyLabels"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new NetworkRevisedKey1SelectedIndex<M, D>(), new NetworkRevisedKey1Selected<M, D>(), null).Invoke("NetworkKey1Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new NetworkRevisedKey1IsAsc<M, D>(), new NetworkRevisedKey1IsAscChanged<M, D>(), null).Invoke("NetworkKey1IsAscending"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new NetworkRevisedKey2SelectedIndex<M, D>(), new NetworkRevisedKey2Selected<M, D>(), null).Invoke("NetworkKey2Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new NetworkRevisedKey2IsAsc<M, D>(), new NetworkRevisedKey2IsAscChanged<M, D>(), null).Invoke("NetworkKey2IsAscending"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new NetworkRevisedKey3SelectedIndex<M, D>(), new NetworkRevisedKey3Selected<M, D>(), null).Invoke("NetworkKey3Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new NetworkRevisedKey3IsAsc<M, D>(), new NetworkRevisedKey3IsAscChanged<M, D>(), null).Invoke("NetworkKey3IsAscending"),
                Binding.oneWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, string[], Msg>(new CalendarDefinitionRevisedKeyLabelsGetter<M, D>()).Invoke("CalendarDefinitionKeyLabels"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new CalendarDefinitionRevisedKeySelectedIndex<M, D>(), new CalendarDefinitionRevisedKeySelected<M, D>(), null).Invoke("CalendarDefinitionKey1Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new CalendarDefinitionRevisedKeyIsAsc<M, D>(), new CalendarDefinitionRevisedKeyIsAscChanged<M, D>(), null).Invoke("CalendarDefinitionKey1IsAscending"),
                Binding.oneWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, string[], Msg>(new CalendarSortLabels<M, D>()).Invoke("CalendarKeyLabels"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new CalendarPrimaryIndex<M, D>(), new SetCalendarPrimaryKey<M, D>(), null).Invoke("CalendarKey1Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new IsCalendarPrimaryAscending<M, D>(), new SetCalendarPrimaryDirection<M, D>(), null).Invoke("CalendarKey1IsAscending"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new CalendarSecondaryIndex<M, D>(), new SetCalendarSecondaryKey<M, D>(), null).Invoke("CalendarKey2Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new IsCalendarSecondaryAscending<M, D>(), new SetCalendarSecondaryDirection<M, D>(), null).Invoke("CalendarKey2IsAscending"),
                Binding.oneWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, string[], Msg>(new ActivityTypeSortLabels<M, D>()).Invoke("ActivityTypeKeyLabels"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new ActivityTypePrimaryIndex<M, D>(), new SetActivityTypePrimaryKey<M, D>(), null).Invoke("ActivityTypeKey1Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new IsActivityTypePrimaryAscending<M, D>(), new SetActivityTypePrimaryDirection<M, D>(), null).Invoke("ActivityTypeKey1IsAscending"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new ActivityTypeSecondaryIndex<M, D>(), new SetActivityTypeSecondaryKey<M, D>(), null).Invoke("ActivityTypeKey2Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new IsActivityTypeSecondaryAscending<M, D>(), new SetActivityTypeSecondaryDirection<M, D>(), null).Invoke("ActivityTypeKey2IsAscending"),
                Binding.oneWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, string[], Msg>(new ConstraintSortLabels<M, D>()).Invoke("ConstraintKeyLabels"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new ConstraintPrimaryIndex<M, D>(), new SetConstraintPrimaryKey<M, D>(), null).Invoke("ConstraintKey1Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new IsConstraintPrimaryAscending<M, D>(), new SetConstraintPrimaryDirection<M, D>(), null).Invoke("ConstraintKey1IsAscending"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new ConstraintSecondaryIndex<M, D>(), new SetConstraintSecondaryKey<M, D>(), null).Invoke("ConstraintKey2Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new IsConstraintSecondaryAscending<M, D>(), new ConstraintChangedKey2DirectionMsg<M, D>(), null).Invoke("ConstraintKey2IsAscending"),
                Binding.oneWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, string[], Msg>(new ActualStartImproperlyChangedKey1Labels<M, D>()).Invoke("ActualStartKeyLabels"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new ActualStartImproperlyChangedKey1Index<M, D>(), new ActualStartImproperlyChangedKey1Msg<M, D>(), null).Invoke("ActualStartKey1Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new ActualStartImproperlyChangedKey1IsAscending<M, D>(), new ActualStartImproperlyChangedKey1DirectionMsg<M, D>(), null).Invoke("ActualStartKey1IsAscending"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new ActualStartImproperlyChangedKey2Index<M, D>(), new ActualStartImproperlyChangedKey2Msg<M, D>(), null).Invoke("ActualStartKey2Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new ActualStartImproperlyChangedKey2IsAscending<M, D>(), new ActualStartImproperlyChangedKey2DirectionMsg<M, D>(), null).Invoke("ActualStartKey2IsAscending"),
                Binding.oneWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, string[], Msg>(new ActualFinishImproperlyChangedKey1Labels<M, D>()).Invoke("ActualFinishKeyLabels"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new ActualFinishImproperlyChangedKey1Index<M, D>(), new ActualFinishImproperlyChangedKey1Msg<M, D>(), null).Invoke("ActualFinishKey1Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new ActualFinishImproperlyChangedKey1IsAscending<M, D>(), new ActualFinishImproperlyChangedKey1DirectionMsg<M, D>(), null).Invoke("ActualFinishKey1IsAscending"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new ActualFinishImproperlyChangedKey2Index<M, D>(), new ActualFinishImproperlyChangedKey2Msg<M, D>(), null).Invoke("ActualFinishKey2Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new ActualFinishImproperlyChangedKey2IsAscending<M, D>(), new ActualFinishImproperlyChangedKey2DirectionMsg<M, D>(), null).Invoke("ActualFinishKey2IsAscending"),
                Binding.oneWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, string[], Msg>(new ForecastDurationChangedKey1Labels<M, D>()).Invoke("ForecastDurationKeyLabels"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new ForecastDurationChangedKey1Index<M, D>(), new ForecastDurationChangedKey1Msg<M, D>(), null).Invoke("ForecastDurationKey1Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new ForecastDurationChangedKey1IsAscending<M, D>(), new ForecastDurationChangedKey1DirectionMsg<M, D>(), null).Invoke("ForecastDurationKey1IsAscending"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new ForecastDurationChangedKey2Index<M, D>(), new ForecastDurationChangedKey2Msg<M, D>(), null).Invoke("ForecastDurationKey2Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new rs<M, D>(), new ro<M, D>(), null).Invoke("ForecastDurationKey2IsAscending"),
                Binding.oneWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, string[], Msg>(new ru<M, D>()).Invoke("SuspendResumeKeyLabels"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new rv<M, D>(), new rx<M, D>(), null).Invoke("SuspendResumeKey1Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new ry<M, D>(), new rz<M, D>(), null).Invoke("SuspendResumeKey1IsAscending"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new sa<M, D>(), new sc<M, D>(), null).Invoke("SuspendResumeKey2Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new sd<M, D>(), new se<M, D>(), null).Invoke("SuspendResumeKey2IsAscending"),
                Binding.oneWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, string[], Msg>(new sf<M, D>()).Invoke("ExternalEarlyStartKeyLabels"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new sg<M, D>(), new si<M, D>(), null).Invoke("ExternalEarlyStartKey1Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new sj<M, D>(), new sk<M, D>(), null).Invoke("ExternalEarlyStartKey1IsAscending"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new sl<M, D>(), new so<M, D>(), null).Invoke("ExternalEarlyStartKey2Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new sp<M, D>(), new sq<M, D>(), null).Invoke("ExternalEarlyStartKey2IsAscending"),
                Binding.oneWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, RevisionKey[], Msg>(new sr<M, D>()).Invoke("ExternalPredecessorKeyLabels"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new ss<M, D>(), new su<M, D>(), null).Invoke("ExternalPredecessorKey1Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new sv<M, D>(), new sw<M, D>(), null).Invoke("ExternalPredecessorKey1IsAscending"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new sx<M, D>(), new sz<M, D>(), null).Invoke("ExternalPredecessorKey2Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new ta<M, D>(), new tb<M, D>(), null).Invoke("ExternalPredecessorKey2IsAscending"),
                Binding.oneWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, string[], Msg>(new tc<M, D>()).Invoke("WbsNodeKeyLabels"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new td<M, D>(), new tf<M, D>(), null).Invoke("WbsNodeKey1Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new tg<M, D>(), new th<M, D>(), null).Invoke("WbsNodeKey1IsAscending"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new ti<M, D>(), new tk<M, D>(), null).Invoke("WbsNodeKey2Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new tl<M, D>(), new tm<M, D>(), null).Invoke("WbsNodeKey2IsAscending"),
                Binding.oneWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, string[], Msg>(new tn<M, D>()).Invoke("NameKeyLabels"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new to<M, D>(), new tq<M, D>(), null).Invoke("NameKey1Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new tr<M, D>(), new tt<M, D>(), null).Invoke("NameKey1IsAscending"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new tu<M, D>(), new tw<M, D>(), null).Invoke("NameKey2Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new tx<M, D>(), new ty<M, D>(), null).Invoke("NameKey2IsAscending"),
                Binding.oneWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, string[], Msg>(new tz<M, D>()).Invoke("LagKeyLabels"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new ua<M, D>(), new uc<M, D>(), null).Invoke("LagKey1Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new ud<M, D>(), new ue<M, D>(), null).Invoke("LagKey1IsAscending"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new uf<M, D>(), new uh<M, D>(), null).Invoke("LagKey2Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new ui<M, D>(), new uj<M, D>(), null).Invoke("LagKey2IsAscending"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, int, Msg>(new uk<M, D>(), new um<M, D>(), null).Invoke("LagKey3Index"),
                Binding.twoWay<Tuple<Tuple<M, D>, TimelineModule.RevisionSortKeys>, bool, Msg>(new un<M, D>(), new uo<M, D>(), null).Invoke("LagKey3IsAscending"),
            });
    }
}
