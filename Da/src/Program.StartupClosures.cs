/*
 * Defines stateless function objects as sealed subclasses of FSharpFunc, so C# code can pass them
 * wherever F# functions are expected. Each class holds no instance state and keeps one shared
 * object in its static Instance field, which callers reuse instead of allocating. The
 * deserializers forward a string to a Serialization module, the message closures build or pass
 * through Msg values, and the geometry closures project an activity geometry to an int.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using static Da.Arrows.Core;
using Da.Shared;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Drarotro;
using Drarotro.Scheduling;
using UtilFs.Collections;
using Color = Da.Shared.Color;

namespace Da {
	public static partial class Program {
		[Serializable]
		internal sealed class ScreenPaneStateDeserializer : FSharpFunc<string, FSharpValueOption<ScreenPaneState>> {
			[DebuggerNonUserCode]
			internal ScreenPaneStateDeserializer() {
			}

			/// <summary>
			/// Forwards the string unchanged to Serialization.ScreenPaneState.deserialize and
			/// returns its value option as is, with no extra checks here.
			/// </summary>
			public override FSharpValueOption<ScreenPaneState> Invoke(string str)
				=> Serialization.ScreenPaneState.deserialize(str);

			/// <summary>
			/// Created once at type initialization, so every caller that reads Instance gets the
			/// same object.
			/// </summary>
			internal static readonly ScreenPaneStateDeserializer Instance = new ScreenPaneStateDeserializer();
		}

		[Serializable]
		internal sealed class ScreenPaneStateDeserializer2 : FSharpFunc<string, FSharpValueOption<ScreenPaneState>> {
			[DebuggerNonUserCode]
			internal ScreenPaneStateDeserializer2() {
			}

			/// <summary>
			/// Does the same forwarding as ScreenPaneStateDeserializer.Invoke, so both give the
			/// same result for the same string.
			/// </summary>
			public override FSharpValueOption<ScreenPaneState> Invoke(string str)
				=> Serialization.ScreenPaneState.deserialize(str);

			internal static readonly ScreenPaneStateDeserializer2 Instance = new ScreenPaneStateDeserializer2();
		}

		[Serializable]
		internal sealed class ScreenPaneStateDeserializer3 : FSharpFunc<string, FSharpValueOption<ScreenPaneState>> {
			[DebuggerNonUserCode]
			internal ScreenPaneStateDeserializer3() {
			}

			/// <summary>
			/// Gives the same result as the other two ScreenPaneState deserializers for the same
			/// string.
			/// </summary>
			public override FSharpValueOption<ScreenPaneState> Invoke(string str)
				=> Serialization.ScreenPaneState.deserialize(str);

			internal static readonly ScreenPaneStateDeserializer3 Instance = new ScreenPaneStateDeserializer3();
		}

		[Serializable]
		internal sealed class GanttColumnsDeserializer : FSharpFunc<string, FSharpValueOption<GanttColumn[]>> {
			[DebuggerNonUserCode]
			internal GanttColumnsDeserializer() {
			}

			/// <summary>
			/// The array and its value option come straight from
			/// Serialization.GanttColumns.deserialize.
			/// </summary>
			public override FSharpValueOption<GanttColumn[]> Invoke(string str)
				=> Serialization.GanttColumns.deserialize(str);

			internal static readonly GanttColumnsDeserializer Instance = new GanttColumnsDeserializer();
		}

		[Serializable]
		internal sealed class InitialMessageAsync : FSharpFunc<Unit, FSharpAsync<Msg>> {
			[DebuggerNonUserCode]
			internal InitialMessageAsync() {
			}

			/// <summary>
			/// Passes the unit argument through cib, then hands that result to cic to get the
			/// asynchronous Msg.
			/// </summary>
			public override FSharpAsync<Msg> Invoke(Unit x)
				=> cic(cib(x));

			internal static readonly InitialMessageAsync Instance = new InitialMessageAsync();
		}

		[Serializable]
		internal sealed class IdentityMessage : FSharpFunc<Msg, Msg> {
			[DebuggerNonUserCode]
			internal IdentityMessage() {
			}

			/// <summary>
			/// Returns its argument unchanged, for places that need a Msg-to-Msg mapping but no
			/// transformation.
			/// </summary>
			public override Msg Invoke(Msg x)
				=> x;

			internal static readonly IdentityMessage Instance = new IdentityMessage();
		}

		[Serializable]
		internal sealed class ErrorOccurredMessage : FSharpFunc<Exception, Msg> {
			[DebuggerNonUserCode]
			internal ErrorOccurredMessage() {
			}

			/// <summary>
			/// Wraps the exception in an ErrorOccurred message so a failure can travel like any
			/// other message.
			/// </summary>
			public override Msg Invoke(Exception exn)
				=> Msg.NewErrorOccurred(exn);

			internal static readonly ErrorOccurredMessage Instance = new ErrorOccurredMessage();
		}

		[Serializable]
		internal sealed class ActivityGeometryId : FSharpFunc<Trees.ActivityGeometry, int> {
			[DebuggerNonUserCode]
			internal ActivityGeometryId() {
			}

			/// <summary>
			/// This projects a geometry to its geometry value, for use as a key or sort value.
			/// </summary>
			public override int Invoke(Trees.ActivityGeometry geom)
				=> geom.geometry;

			internal static readonly ActivityGeometryId Instance = new ActivityGeometryId();
		}

		[Serializable]
		internal sealed class ActivityGeometryId2 : FSharpFunc<Trees.ActivityGeometry, int> {
			[DebuggerNonUserCode]
			internal ActivityGeometryId2() {
			}

			/// <summary>
			/// Makes the same projection as ActivityGeometryId.Invoke.
			/// </summary>
			public override int Invoke(Trees.ActivityGeometry geom)
				=> geom.geometry;

			internal static readonly ActivityGeometryId2 Instance = new ActivityGeometryId2();
		}
	}
}
