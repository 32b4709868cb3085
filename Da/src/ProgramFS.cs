/*
 * Moves messages raised outside the update loop onto the WPF dispatcher's thread through a shared
 * event, and lets update handlers run only when a dataset is loaded. ifDatasetExists hands the
 * loaded dataset to a callback, or else returns the model unchanged.
 */
using Da.Arrows;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Drarotro;
using Drarotro.Scheduling;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using UtilFs.Collections;


namespace Da
{
  /// <summary>Elmish.WPF updates.
  /// </summary>
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static partial class Program
  {
    public static FSharpEvent<Program.Msg> externalMsgDispatched { get; } =
      new FSharpEvent<Program.Msg>();

    public static void dispatchExternalMsg(Program.Msg msg)
    {
      Dispatcher dispatcher = Application.Current.Dispatcher;
      // BeginInvoke queues the trigger and returns at once, so subscribers receive msg later on
      // the dispatcher's thread.
      DispatcherExtensions.BeginInvoke(dispatcher,
        new Action(() => { Program.externalMsgDispatched.Trigger(msg); }));
    }

    public static Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<TModelMsg, Unit>, Unit>>>
      ifDatasetExists<TModelMsg>(
        FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>,
        Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<TModelMsg, Unit>, Unit>>>>
          getResult,
        Program.Model model)
    {
      FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>> activeDatasetModel =
        model.dataset;

      // Tag 1 is the ValueSome case; ValueNone (Tag 0) goes to the else branch.
      if (activeDatasetModel.Tag == 1)
      {
        return getResult.Invoke(activeDatasetModel.Item);
      }

      else
      {
        // With no dataset, the result is an empty command list, so nothing gets dispatched.
        return new Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<TModelMsg, Unit>, Unit>>>(
          model,
          FSharpList<FSharpFunc<FSharpFunc<TModelMsg, Unit>, Unit>>.Empty);
      }
    }
  }
}
