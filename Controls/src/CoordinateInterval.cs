namespace Controls;

/// <summary>
/// A span on one axis, in device-independent units. Column extents and horizontal viewports use
/// it; both ends count as inside.
/// </summary>
public readonly struct CoordinateInterval
{
    public static readonly CoordinateInterval Empty = new CoordinateInterval(0, 0);

    public CoordinateInterval(double start, double finish)
    {
        Start = start;
        Finish = finish;
    }

    public double Start { get; }
    public double Finish { get; }
    public double Width => Finish - Start;

    /// <summary>
    /// Closed intervals, so two that only touch, such as [0,100] and [100,150], intersect.
    /// </summary>
    public bool IntersectsWithClosed(CoordinateInterval other) => Start <= other.Finish && other.Start <= Finish;
}

/// <summary>
/// A span of whole units, such as schedule minutes. Finish is exclusive, so an interval whose
/// finish is not past its start holds nothing.
/// </summary>
public readonly struct IntCoordinateInterval
{
    public static readonly IntCoordinateInterval Empty = new IntCoordinateInterval(0, 0);

    public IntCoordinateInterval(int start, int finish)
    {
        Start = start;
        Finish = finish;
    }

    public int Start { get; }
    public int Finish { get; }
    public int Width => Finish - Start;
    public bool IsEmpty => Finish <= Start;

    public IntCoordinateInterval WithStart(int start) => new IntCoordinateInterval(start, Finish);
    public IntCoordinateInterval WithFinish(int finish) => new IntCoordinateInterval(Start, finish);
}
