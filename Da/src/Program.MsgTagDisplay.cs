/*
 * Adds construction, case checks and text rendering for the later cases of the Msg message type.
 * Cases that carry data get a New... factory that builds the matching nested subclass from its
 * arguments. Cases without data are exposed as static properties that read a stored instance
 * instead of building a new object. Each Is... property compares the private _tag field with a
 * fixed number, and the cases here use consecutive tags from 80 through 93, so these numbers must
 * stay in step with wherever _tag is assigned. Tag exposes that number, and ToString and the
 * debugger display both render the message through F# printf formatting.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Text.Json;
using Da.Cs;
using Da.Shared;
using Dapper;
using Elmish;
using Elmish.WPF;
using Microsoft.Data.Sqlite;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Reflection;
using OfficeOpenXml;
using OfficeOpenXml.ConditionalFormatting;
using OfficeOpenXml.DataValidation;
using OfficeOpenXml.Style;
using static Da.Shared.ActivityFocusBehavior;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace Da;

public static partial class Program {
  public partial class Msg : IEquatable<Msg>, IStructuralEquatable
  {
    public static Msg NewSetAnnotationPages(AnnotationPage[] item) =>
        new Msg.SetAnnotationPages(item);

    [DebuggerNonUserCode]
    public bool IsSetAnnotationPages => _tag == 80;

    /// <summary>
    /// Reads a static field instead of allocating, so every access returns the same object.
    /// </summary>
    public static Msg PrevAnnotationPage { [DebuggerNonUserCode] get => _unique_PrevAnnotationPage; }

    [DebuggerNonUserCode]
    public bool IsPrevAnnotationPage => _tag == 81;

    public static Msg NextAnnotationPage { [DebuggerNonUserCode] get => _unique_NextAnnotationPage; }

    [DebuggerNonUserCode]
    public bool IsNextAnnotationPage => _tag == 82;

    public static Msg NewGoToNetworkActivity(FSharpValueOption<int> item) =>
        new Msg.GoToNetworkActivity(item);
  
    [DebuggerNonUserCode]
        public bool IsGoToNetworkActivity => _tag == 83;

    /// <summary>
    /// The focus behaviour is passed unchanged to the case alongside the optional activity number.
    /// </summary>
    public static Msg NewGoToGanttActivity(FSharpValueOption<int> item1, ActivityFocusBehavior _focusBehvaior) =>
      new Msg.GoToGanttActivity(item1, _focusBehvaior);

    [DebuggerNonUserCode]
    public bool IsGoToGanttActivity => _tag == 84;

    /// <summary>
    /// The arguments keep their order: event kind, then the int key number, then the key itself.
    /// </summary>
    public static Msg NewChangeRevisionSortKey(SyntheticEventKind item1, int _keyNumber, RevisionKey item3) =>
      new Msg.ChangeRevisionSortKey(item1, _keyNumber, item3);

    [DebuggerNonUserCode]
    public bool IsChangeRevisionSortKey => _tag == 85;

    public static Msg NewChangeRevisionSortKeyDirection(SyntheticEventKind item1, int _keyNumber, RevisionKeyDirection item3) =>
      new Msg.ChangeRevisionSortKeyDirection(item1, _keyNumber, item3);

    [DebuggerNonUserCode]
    public bool IsChangeRevisionSortKeyDirection => _tag == 86;

    public static Msg FlushLogs { [DebuggerNonUserCode] get => _unique_FlushLogs; }

    [DebuggerNonUserCode]
    public bool IsFlushLogs => _tag == 87;

    public static Msg FlushLogsCompleted { [DebuggerNonUserCode] get => _unique_FlushLogsCompleted; }

    [DebuggerNonUserCode]
    public bool IsFlushLogsCompleted => _tag == 88;

    public static Msg Exit { [DebuggerNonUserCode] get => _unique_Exit; }

    [DebuggerNonUserCode]
    public bool IsExit => _tag == 89;

    public static Msg ShutDown { [DebuggerNonUserCode] get => _unique_ShutDown; }

    [DebuggerNonUserCode]
    public bool IsShutDown => _tag == 90;

    public static Msg NewErrorOccurred(Exception item) =>
      new Msg.ErrorOccurred(item);
  
    [DebuggerNonUserCode]
    public bool IsErrorOccurred => _tag == 91;

    /// <summary>
    /// Accepts any sequence of messages and hands it unchanged to the case constructor.
    /// </summary>
    public static Msg NewCompoundMsg(IEnumerable<Msg> item) =>
      new Msg.CompoundMsg(item);
  
    [DebuggerNonUserCode]
    public bool IsCompoundMsg => _tag == 92;

    public static Msg NoOp { [DebuggerNonUserCode] get => _unique_NoOp; }

    [DebuggerNonUserCode]
    public bool IsNoOp => _tag == 93;

    /// <summary>
    /// Public read of the case number that the Is... properties test against.
    /// </summary>
    [DebuggerNonUserCode]
    public int Tag => _tag;

    /// <summary>
    /// Uses a different format string from ToString, then applies the resulting function to this
    /// message.
    /// </summary>
    [DebuggerNonUserCode]
    internal object __DebugDisplay() =>
      PrintFormatToString(new PrintfFormat<FSharpFunc<Msg, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);

    /// <summary>
    /// Builds an F# formatting function from the %+A format and applies it to this message.
    /// </summary>
    public override string ToString() =>
      PrintFormatToString(new PrintfFormat<FSharpFunc<Msg, string>, Unit, string, string, Msg>("%+A")).Invoke(this);
  }
}
