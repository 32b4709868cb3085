/*
 * Turns progress arrows and virtual activities into text and binary records, and builds the inputs
 * for a constraint virtual activity. describeActArrow and describeRelArrow use an ArrowId's item
 * as an index into the activity or relationship arrow arrays of ProgressArrows. They split the
 * arrow word into a category and a virtual index, then split that descriptor's gtm into a kind and
 * an index that pick activity codes or unified relationships. writeActDesc writes a descriptor to
 * a BinaryWriter using the same kind split, and buildConstraintInputs derives a constraint's start
 * dates from the current data date and, when given, the previous run's outputs. ArrowId and
 * ProgressArrowCategory are tagged structs that compare and hash by tag first.
 */
namespace Da.Arrows;

using Microsoft.FSharp.Core;
using Drarotro;
using Drarotro.Scheduling;
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UtilFs.Collections;

public static partial class Core
{
    /// <summary>
    /// Builds the ActivityInputs for a constraint virtual activity and returns it with
    /// int.MinValue, the scheduled start and the unchanged constraintDate. int.MaxValue marks a
    /// date that is not set throughout: every start check below tests &lt; int.MaxValue.
    /// </summary>
    internal static Tuple<ActivityInputs, int, int, int> buildConstraintInputs<a, b, c, d>(Types.UnifiedSchedule<a> unifiedSchedule, ScheduleInputs<b> inputs, FSharpValueOption<Tuple<int, ScheduleInputs<c>, VirtualScheduleInputsOutputs>> prev, ActivityInputs dummy, int actVirtualId, int constraintDate, d virtActCode)
    {
        ActivityInputs prevActInputs;
        int prevDataDate;
        // Tag 1 is the ValueSome case of the F# value option; the previous run then supplies this
        // activity's earlier actual start and the earlier data date.
        if (prev.Tag == 1)
        {
            Tuple<int, ScheduleInputs<c>, VirtualScheduleInputsOutputs> prevValue = prev.Value;
            VirtualScheduleInputsOutputs prevOutputs = prevValue.Item3;
            ScheduleInputs<c> prevInputs = prevValue.Item2;
            VirtualActivities activities = prevOutputs.activities;
            // actVirtualId indexes the previous run's virtual activities, so it must be a valid
            // index in that array.
            prevActInputs = activities.activities[actVirtualId];
            prevDataDate = prevInputs.dataDate;
        }
        else
        {
            // With no previous run, the dummy's inputs are read and prevDataDate is set to the
            // current data date, so the prevDataDate tests below give int.MaxValue.
            prevActInputs = dummy;
            prevDataDate = inputs.dataDate;
        }
        int actualStart = 0;
        int scheduledStart = 0;
        // Constraint on or before the data date: the start is the earlier of the constraint date
        // and any earlier known start, and both actual and scheduled start take it. Example:
        // dataDate 100, constraintDate 90 and previous actualStartR 95 give 90; a previous
        // actualStartR of 80 gives 80.
        if (constraintDate <= inputs.dataDate)
        {
            int startDate;
            if (prevActInputs.actualStartR < int.MaxValue)
            {
                int prevActualStart = prevActInputs.actualStartR;
                if (constraintDate < prevActualStart)
                {
                    startDate = constraintDate;
                }
                else
                {
                    startDate = prevActualStart;
                }
            }
            else
            {
                // With no recorded actual start, the previous data date counts as a start only
                // when it is before the current one; otherwise int.MaxValue lets the constraint
                // date win. Example: prevDataDate 70, dataDate 100, constraintDate 90 gives 70.
                int prevStart = ((prevDataDate >= inputs.dataDate) ? int.MaxValue : prevDataDate);
                if (constraintDate < prevStart)
                {
                    startDate = constraintDate;
                }
                else
                {
                    startDate = prevStart;
                }
            }
            actualStart = startDate;
            scheduledStart = startDate;
        }
        else
        {
            // Constraint after the data date: the scheduled start is the data date. The actual
            // start is any earlier recorded start, or else the previous data date if it is before
            // the current one, or else int.MaxValue.
            if (prevActInputs.actualStartR < int.MaxValue)
            {
                actualStart = prevActInputs.actualStartR;
                scheduledStart = inputs.dataDate;
            }
            else
            {
                actualStart = ((prevDataDate >= inputs.dataDate) ? int.MaxValue : prevDataDate);
                scheduledStart = inputs.dataDate;
            }
        }
        int significantConstraint;
        // A constraint date after the data date is not kept as significant; int.MaxValue leaves it
        // unset.
        if (constraintDate <= inputs.dataDate)
        {
            significantConstraint = constraintDate;
        }
        else
        {
            significantConstraint = int.MaxValue;
        }
        // The constraint activity gets the calendar id stored in dummyCalendarId.
        int scheduleDefault = unifiedSchedule.calendars.dummyCalendarId;
        int constraintOffset;
        // A future constraint becomes an offset from the data date instead. Example: dataDate 100
        // and constraintDate 120 give offset 20, significantConstraint int.MaxValue and scheduled
        // start 100; constraintDate 90 gives offset 0.
        if (constraintDate <= inputs.dataDate)
        {
            constraintOffset = 0;
        }
        else
        {
            constraintOffset = constraintDate - inputs.dataDate;
        }
        // The first argument is -1 and the numeric ones other than these are 0; only the calendar,
        // the offset, the actual start and the significant constraint vary with the inputs.
        ActivityInputs constraintInputs = new ActivityInputs(-1, scheduleDefault, 0, 0, 0, constraintOffset, actualStart, significantConstraint, 0);
        // OR-ing int.MinValue sets only the sign bit of exists_activityConstraint and leaves its
        // other bits as the constructor set them.
        constraintInputs.exists_activityConstraint |= int.MinValue;
        return new Tuple<ActivityInputs, int, int, int>(constraintInputs, int.MinValue, scheduledStart, constraintDate);
    }

    /// <summary>
    /// Describes an activity arrow as text, for example an activity code followed by its category.
    /// arrowId.item is used directly as the index into arrows.activityArrows; the tag of arrowId is
    /// not read.
    /// </summary>
    internal static string describeActArrow<a>(ProgressArrows arrows, Types.UnifiedSchedule<a> unifiedSchedule, ArrowId arrowId, Unit unitVar)
    {
        // _word is a signed int, so shifting it right by 28 keeps the sign: a word with its top
        // bit set gives a negative code and an empty category. Example: a word of 0x30000005 gives
        // code 3, "dur", and descriptor 5.
        ActivityProgressArrow activityProgressArrow = arrows.activityArrows.rawArrayUnsafe[arrowId.item];

        // The top 4 bits of _word select the category. Codes 0-2 read as "start" and 3-5 as "dur",
        // and any other code gives an empty category.
        string category = (activityProgressArrow._word >> 28) switch
        {
            0 => "start",
            1 => "start",
            2 => "start",
            3 => "dur",
            4 => "dur",
            5 => "dur",
            _ => "",
        };

        // The low 22 bits of _word index the virtual activity descriptors.
        Types.VirtualActivityDesc virtualActivityDesc = unifiedSchedule.virtualNetwork.activityDescriptions.rawArrayUnsafe[activityProgressArrow._word & 4194303];
        // gtm holds a kind in its top 8 bits and an index in its low 24 bits. The index names a
        // native activity for kinds 0, 2, 3 and 4 and a unified relationship for kind 1. Example:
        // gtm 0x02000007 is kind 2, index 7.
        int index = virtualActivityDesc.gtm & 16777215;
        TypedIndexArray<string> nativeActCodes = unifiedSchedule.network.activityCodes;

        switch (virtualActivityDesc.gtm >> 24)
        {
            case 0:
                return string.Concat(nativeActCodes.rawArrayUnsafe[index], " ", category);
            case 1:
                {
                    // For a lag, the text gives the predecessor code, the relationship type
                    // abbreviation and the successor code, then "lag" and the category.
                    Types.UnifiedRel unifiedRel = unifiedSchedule.network.unifiedRels.rawArrayUnsafe[index];

                    object[] printfArgs = new object[4];
                    printfArgs[0] = nativeActCodes.rawArrayUnsafe[unifiedRel.predActId];
                    printfArgs[1] = Da.Helpers.printRelTypeAbbrev(unifiedRel.relType);
                    printfArgs[2] = nativeActCodes.rawArrayUnsafe[unifiedRel.succActId];
                    printfArgs[3] = category;

                    // The %P() slots are filled in order from printfArgs, giving pred->type->succ
                    // lag category.
                    return PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Tuple<string, string, string, string>>("%P()->%P()->%P() lag %P()", printfArgs, null));
                }
            case 2:
                return string.Concat(nativeActCodes.rawArrayUnsafe[index], " constraint ", category);
            case 3:
                return string.Concat(nativeActCodes.rawArrayUnsafe[index], " external start ", category);
            case 4:
                return string.Concat(nativeActCodes.rawArrayUnsafe[index], " resume ", category);
            default:
                // Kinds outside 0-4, including negative ones from a set top bit in gtm, throw
                // here.
                throw new Exception("impossible");
        }
    }

    /// <summary>
    /// Describes a relationship arrow as from-&gt;type-&gt;to followed by its category.
    /// arrowId.item indexes arrows.relationshipArrows, and its tag is not read.
    /// </summary>
    internal static string describeRelArrow<a>(ProgressArrows arrows, Types.UnifiedSchedule<a> unifiedSchedule, ArrowId arrowId, Unit unitVar)
    {
        RelationshipProgressArrow relationshipProgressArrow = arrows.relationshipArrows.rawArrayUnsafe[arrowId.item];

        // Only codes 0-2 in the top 4 bits have a category, "start"; any other code, including a
        // negative one from a set sign bit, leaves it empty.
        string category = (relationshipProgressArrow._word >> 28) switch
        {
            0 => "start",
            1 => "start",
            2 => "start",
            _ => "",
        };

        // The low 22 bits of _word index the virtual relationships.
        Types.VirtualRel virtualRel = unifiedSchedule.virtualNetwork.predRels.rawArrayUnsafe[relationshipProgressArrow._word & 4194303];
        TypedIndexArray<Types.VirtualActivityDesc> virtualActivityDescs = unifiedSchedule.virtualNetwork.activityDescriptions;
        TypedIndexArray<string> nativeActCodes = unifiedSchedule.network.activityCodes;
        TypedIndexArray<Types.UnifiedRel> unifiedRels = unifiedSchedule.network.unifiedRels;

        // predActId is the from end of the virtual relationship and succActId the to end. Each is
        // described by its own kind.
        Types.VirtualActivityDesc virtualActivityDesc = virtualActivityDescs.rawArrayUnsafe[virtualRel.predActId];
        int index = virtualActivityDesc.gtm & 16777215;
        string fromText;
        switch (virtualActivityDesc.gtm >> 24)
        {
            case 0:
                fromText = nativeActCodes.rawArrayUnsafe[index];
                break;
            // A lag activity is named after the predecessor (predActId) of its relationship when it is
            // the from end, and after the successor (succActId) when it is the to end.
            case 1:
                fromText = string.Concat(nativeActCodes.rawArrayUnsafe[unifiedRels.rawArrayUnsafe[index].predActId], " lag");
                break;
            case 2:
                fromText = string.Concat(nativeActCodes.rawArrayUnsafe[index], " constraint");
                break;
            case 3:
                fromText = string.Concat(nativeActCodes.rawArrayUnsafe[index], " ext. start");
                break;
            case 4:
                fromText = string.Concat(nativeActCodes.rawArrayUnsafe[index], " resume");
                break;
            default:
                throw new Exception("impossible");
        }

        // The same kind decoding is repeated for the to end, reusing virtualActivityDesc and
        // index.
        virtualActivityDesc = virtualActivityDescs.rawArrayUnsafe[virtualRel.succActId];
        index = virtualActivityDesc.gtm & 16777215;
        string toText;
        switch (virtualActivityDesc.gtm >> 24)
        {
            case 0:
                toText = nativeActCodes.rawArrayUnsafe[index];
                break;
            case 1:
                // The prefix comes first here, so a lag at the to end reads "lag to" and the
                // successor code, while a lag at the from end reads the predecessor code and
                // "lag".
                toText = "lag to " + nativeActCodes.rawArrayUnsafe[unifiedRels.rawArrayUnsafe[index].succActId];
                break;
            case 2:
                toText = string.Concat(nativeActCodes.rawArrayUnsafe[index], " constraint");
                break;
            case 3:
                toText = string.Concat(nativeActCodes.rawArrayUnsafe[index], " ext. start");
                break;
            case 4:
                toText = string.Concat(nativeActCodes.rawArrayUnsafe[index], " resume");
                break;
            default:
                throw new Exception("impossible");
        }

        object[] printfArgs = new object[4];
        printfArgs[0] = fromText;
        printfArgs[1] = Da.Helpers.printRelTypeAbbrev(virtualRel.relType);
        printfArgs[2] = toText;
        printfArgs[3] = category;
        // Unlike describeActArrow, this format has no "lag" word; any lag wording comes from
        // fromText or toText.
        return PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Tuple<string, string, string, string>>("%P()->%P()->%P() %P()", printfArgs, null));
    }

    /// <summary>
    /// Writes one virtual activity descriptor to writer as a 32-bit header followed by activity
    /// code strings, taking the codes from actCodes. The header puts arrowTypeByte in bits 24-31,
    /// arrowFlagsByte from bit 8 up and the kind in the low byte; these fields do not overlap only
    /// while both bytes are below 256. Example: type 2, flags 1 and kind 3 give 0x02000103.
    /// </summary>
    internal static void writeActDesc<a>(Types.UnifiedSchedule<a> unifiedSchedule, BinaryWriter writer, TypedIndexArray<string> actCodes, int arrowTypeByte, int arrowFlagsByte, Types.VirtualActivityDesc actDesc)
    {
        int kind = actDesc.gtm >> 24;
        switch (kind)
        {
            case 0:
                {
                    // BinaryWriter writes the int as four little-endian bytes and each string with
                    // a length prefix, so a reader takes the header first and then the code.
                    writer.Write((arrowTypeByte << 24) | (arrowFlagsByte << 8) | 0);
                    writer.Write(actCodes.rawArrayUnsafe[actDesc.gtm & 16777215]);
                    break;
                }
            case 1:
                {
                    // A lag activity writes both relationship ends and then a single type byte, so
                    // a reader must read two strings and a byte for kind 1. It reads from network.unifiedPredRels,
                    // while the describe methods read from network.unifiedRels.
                    writer.Write((arrowTypeByte << 24) | (arrowFlagsByte << 8) | 1);
                    Types.UnifiedRel unifiedRel = unifiedSchedule.network.unifiedPredRels.rawArrayUnsafe[actDesc.gtm & 16777215];

                    writer.Write(actCodes.rawArrayUnsafe[unifiedRel.predActId]);
                    writer.Write(actCodes.rawArrayUnsafe[unifiedRel.succActId]);
                    // The relationship type is stored as byte 0 for finishToStart, 1 for
                    // finishToFinish, 2 for startToStart and 3 for startToFinish. Any other type
                    // throws after the header and both codes are already in the stream.
                    switch (unifiedRel.relType)
                    {
                        case RelationshipType.finishToStart:
                            writer.Write((byte)0);
                            break;
                        case RelationshipType.finishToFinish:
                            writer.Write((byte)1);
                            break;
                        case RelationshipType.startToStart:
                            writer.Write((byte)2);
                            break;
                        case RelationshipType.startToFinish:
                            writer.Write((byte)3);
                            break;
                        default:
                            throw new Exception("impossible");
                    }

                    break;
                }
            case 2:
                {
                    writer.Write((arrowTypeByte << 24) | (arrowFlagsByte << 8) | 2);
                    writer.Write(actCodes.rawArrayUnsafe[actDesc.gtm & 16777215]);
                    break;
                }
            case 3:
                {
                    writer.Write((arrowTypeByte << 24) | (arrowFlagsByte << 8) | 3);
                    writer.Write(actCodes.rawArrayUnsafe[actDesc.gtm & 16777215]);
                    break;
                }
            case 4:
                {
                    writer.Write((arrowTypeByte << 24) | (arrowFlagsByte << 8) | 4);
                    writer.Write(actCodes.rawArrayUnsafe[actDesc.gtm & 16777215]);
                    break;
                }
            default:
                // An unknown kind throws before anything is written, so no bytes reach the stream
                // for it.
                throw new Exception("case not handled");
        }
    }

    /// <summary>
    /// Two-case tagged id: tag 0 is an activity arrow and tag 1 a relationship arrow, and item is
    /// the index into the matching arrow array. The constructor is private, so apart from
    /// default(ArrowId), which is ActArrow 0, values come only from NewActArrow and NewRelArrow.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    [Struct]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public readonly struct ArrowId : IEquatable<ArrowId>, IStructuralEquatable, IComparable<ArrowId>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int item;

        /// <summary>
        /// 0 for ActArrow and 1 for RelArrow; it is set once by the private constructor.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        private ArrowId(int tag, int item)
        {
            _tag = tag;
            this.item = item;
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsActArrow
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 0;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsRelArrow
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 1;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        [DebuggerNonUserCode]
        public int Item
        {
            [DebuggerNonUserCode]
            get
            {
                return item;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get
            {
                return _tag;
            }
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static ArrowId NewActArrow(int item)
        {
            return new ArrowId(0, item);
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static ArrowId NewRelArrow(int item)
        {
            return new ArrowId(1, item);
        }

        /// <summary>
        /// Feeds the DebuggerDisplay attribute, so the debugger shows the case and item formatted
        /// with %+0.8A.
        /// </summary>
        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ArrowId, string>>(new PrintfFormat<FSharpFunc<ArrowId, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ArrowId, string>>(new PrintfFormat<FSharpFunc<ArrowId, string>, Unit, string, string, ArrowId>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders by tag first, so every act arrow sorts before every rel arrow, and then by item.
        /// Items give -1, 0 or 1 through two boolean tests, which cannot overflow the way
        /// subtracting two large items could; the tags are only 0 or 1, so subtracting them is
        /// exact.
        /// </summary>
        public int CompareTo(ArrowId obj)
        {
            int tag = _tag;
            int otherTag = obj._tag;
            if (tag == otherTag)
            {
                int result;

                if (Tag != 0)
                {
                    int value = item;
                    int otherValue = obj.item;
                    result = ((value > otherValue) ? 1 : 0) - ((value < otherValue) ? 1 : 0);
                }
                else
                {
                    int value = item;
                    int otherValue = obj.item;
                    result = ((value > otherValue) ? 1 : 0) - ((value < otherValue) ? 1 : 0);
                }

                return result;
            }

            return tag - otherTag;
        }

        /// <summary>
        /// obj is unboxed, so a value that is not an ArrowId throws InvalidCastException and null
        /// throws NullReferenceException.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((ArrowId)obj);
        }

        /// <summary>
        /// comp is not consulted; the result is the same as CompareTo(ArrowId).
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            ArrowId arrowId = (ArrowId)obj;
            int tag = _tag;
            int otherTag = arrowId._tag;
            if (tag == otherTag)
            {
                int result;

                if (Tag != 0)
                {
                    int value = item;
                    int otherValue = arrowId.item;
                    result = ((value > otherValue) ? 1 : 0) - ((value < otherValue) ? 1 : 0);
                }
                else
                {
                    int value = item;
                    int otherValue = arrowId.item;
                    result = ((value > otherValue) ? 1 : 0) - ((value < otherValue) ? 1 : 0);
                }
                return result;
            }
            return tag - otherTag;
        }

        /// <summary>
        /// Equal only when both tag and item match, so ActArrow 3 and RelArrow 3 are different.
        /// </summary>
        public bool Equals(ArrowId obj)
        {
            int tag = _tag;
            int otherTag = obj._tag;
            if (tag == otherTag)
            {
                return (Tag == 0) ? (item == obj.item) : (item == obj.item);
            }
            return false;
        }

        /// <summary>
        /// Mixes the tag into the item: tag 0 gives item - 1640531527 and tag 1 gives item -
        /// 1640531463, since (1 &lt;&lt; 6) + (1 &gt;&gt; 2) is 64. Example: ActArrow 5 hashes to
        /// -1640531522. comp is not used.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int result = 0;
            if (Tag == 0)
            {
                result = 0;
                result = -1640531527 + (item + ((result << 6) + (result >> 2)));
                return result;
            }
            result = 1;
            result = -1640531527 + (item + ((result << 6) + (result >> 2)));
            return result;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(ArrowId obj, IEqualityComparer comp)
        {
            int tag = _tag;
            int otherTag = obj._tag;
            if (tag == otherTag)
            {
                return (Tag == 0) ? (item == obj.item) : (item == obj.item);
            }
            return false;
        }

        /// <summary>
        /// Returns false for null and for any boxed value of another type, and never throws.
        /// </summary>
        public override bool Equals(object other)
        {
            if (!(other is ArrowId arrowId))
            {
                return false;
            }
            return Equals(arrowId);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (!(obj is ArrowId arrowId))
            {
                return false;
            }
            return Equals(arrowId, comp);
        }
    }

    /// <summary>
    /// Two-case tag with Start as 0 and Dur as 1. It holds only the tag and carries no item.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Size = 1, CharSet = CharSet.Auto)]
    [Struct]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public readonly struct ProgressArrowCategory : IEquatable<ProgressArrowCategory>, IStructuralEquatable, IComparable<ProgressArrowCategory>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ProgressArrowCategory))]
        [DebuggerNonUserCode]
        internal ProgressArrowCategory(int _tag)
        {
            this._tag = _tag;
        }

        /// <summary>
        /// Each read builds a new value, and since equality is by tag, two reads of Start compare
        /// equal.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static ProgressArrowCategory Start
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerNonUserCode]
            get
            {
                return new ProgressArrowCategory(0);
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static ProgressArrowCategory Dur
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerNonUserCode]
            get
            {
                return new ProgressArrowCategory(1);
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsStart
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 0;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsDur
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 1;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get
            {
                return _tag;
            }
        }

        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProgressArrowCategory, string>>(new PrintfFormat<FSharpFunc<ProgressArrowCategory, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProgressArrowCategory, string>>(new PrintfFormat<FSharpFunc<ProgressArrowCategory, string>, Unit, string, string, ProgressArrowCategory>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Equal tags give 0; different tags give their difference, so Start sorts before Dur.
        /// </summary>
        public int CompareTo(ProgressArrowCategory obj)
        {
            int tag = _tag;
            int otherTag = obj._tag;
            if (tag == otherTag)
            {
                return 0;
            }
            return tag - otherTag;
        }

        /// <summary>
        /// Unboxing throws InvalidCastException for another type and NullReferenceException for
        /// null.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((ProgressArrowCategory)obj);
        }

        /// <summary>
        /// comp is ignored, and the result matches CompareTo(ProgressArrowCategory).
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            ProgressArrowCategory progressArrowCategory = (ProgressArrowCategory)obj;
            int tag = _tag;
            int otherTag = progressArrowCategory._tag;
            if (tag == otherTag)
            {
                return 0;
            }
            return tag - otherTag;
        }

        public bool Equals(ProgressArrowCategory obj)
        {
            int tag = _tag;
            int otherTag = obj._tag;
            return tag == otherTag;
        }

        /// <summary>
        /// The hash is the tag itself: 0 for Start and 1 for Dur.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            return _tag;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(ProgressArrowCategory obj, IEqualityComparer comp)
        {
            int tag = _tag;
            int otherTag = obj._tag;
            return tag == otherTag;
        }

        public override bool Equals(object other)
        {
            if (!(other is ProgressArrowCategory progressArrowCategory))
            {
                return false;
            }
            return Equals(progressArrowCategory);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (!(obj is ProgressArrowCategory progressArrowCategory))
            {
                return false;
            }
            return Equals(progressArrowCategory, comp);
        }
    }

    [Serializable]
    [Struct]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public readonly partial struct Offset : IEquatable<Offset>, IStructuralEquatable, IComparable<Offset>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// _working and _total are both readonly ints, so an Offset cannot change once it is built.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _working;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _total;
    }

}
