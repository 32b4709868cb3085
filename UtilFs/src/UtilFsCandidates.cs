namespace UtilFsCandidates
{
    /// <summary>
    /// Marks a type that rents and returns buffers of T (BasicAnalysisPool).
    /// </summary>
    public interface IArrayPool<T>
    {
    }
}
