/*
 * Selects schedule revision group nodes: a timeline node whose type tag is 10 comes back paired
 * with its revision group properties, and any other node gives no value.
 */
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class TimelineModule
{
	internal sealed partial class bsa : FSharpFunc<TimelineNode, FSharpValueOption<(TimelineNode, ScheduleRevisionGroupProps)>>
	{
		/// <summary>
		/// The function holds no state, so one shared instance is enough.
		/// </summary>
		internal static readonly bsa gcg = new bsa();

		public override FSharpValueOption<(TimelineNode, ScheduleRevisionGroupProps)> Invoke(TimelineNode categoryNode)
		{
			TimelineNodeType nodeType = categoryNode.NodeType;
			// The cast below relies on tag 10 being the ScheduleRevisionGroup case.
			if (nodeType.Tag == 10)
			{
				TimelineNodeType.ScheduleRevisionGroup scheduleRevisionGroup = (TimelineNodeType.ScheduleRevisionGroup)nodeType;
				ScheduleRevisionGroupProps item = scheduleRevisionGroup.item;
				return FSharpValueOption<(TimelineNode, ScheduleRevisionGroupProps)>.NewValueSome((categoryNode, item));
			}
			// The default value option is ValueNone, meaning the node is skipped.
			return default(FSharpValueOption<(TimelineNode, ScheduleRevisionGroupProps)>);
		}
	}
}
