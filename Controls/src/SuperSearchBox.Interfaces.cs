using System.Collections.Generic;
using System.Threading.Tasks;

namespace Controls;

public enum SuperSearchProvidedHandleTypes                                  // what the handles returned by a search provider are
{
    EnumeratedItemIndices                                                   // indices of the items in the searched list's order
}

/// <summary>
/// Filters a list for a search box. The operation id is handed back with the result so that a
/// search box can drop results of searches it has since replaced.
/// </summary>
public interface ISuperSearchBoxProvider
{
    ValueTask<(IEnumerable<int> OrderedItemIds, int Count, SuperSearchProvidedHandleTypes handleTypes, string lastSearchText, TId operationId)> GetFilteredInHandles<TId>(string searchText, TId operationId);
}
