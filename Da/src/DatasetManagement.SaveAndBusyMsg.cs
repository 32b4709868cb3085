/*
 * Saves the selected dataset of a model through a debouncer keyed by dataset id, and classifies
 * messages as busy by their case tag.
 */
using System;
using Microsoft.FSharp.Core;
using Model = Da.DatasetManagement.OpenProjectModel;

namespace Da;

public static partial class DatasetManagement {
    public static void saveDatasetIfNeeded(Model newModel) {
        // With no dataset open, selectedStoredDatasetIdx is None, which is null here, so nothing is saved.
        if (newModel.selectedStoredDatasetIdx is not FSharpOption<int> duo) return;
        var id = duo.Value;
        var dataset = newModel.storedDatasets[id];
        // The lambda captures this dataset and newModel, so the save writes their state as of this
        // call.
        saveDatasetDebouncer.TryExecute(async ct => {
          await Persistence.saveDataset(dataset, newModel);
          return null;
        }, dataset.id);
    }

    public static bool isBusyMsg(Msg msg) {
      // Only the tag values listed below count as busy; every other tag returns false.
      switch (msg.Tag) {
        case 12:
        case 13:
        case 16:
        case 21:
        case 22:
        case 23:
        case 27:
          return true;
        default: return false;
      }
    }
}
