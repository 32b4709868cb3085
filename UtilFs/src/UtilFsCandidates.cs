namespace UtilFsCandidates
{
    /// <summary>
    /// Marks a type that rents and returns buffers of T (BasicAnalysisPool).
    /// </summary>
    public interface IArrayPool<T>
    {
        /// <summary>An array of at least minimumLength items, the pool's until returned.</summary>
        T[] Rent(int minimumLength);
    }
}
