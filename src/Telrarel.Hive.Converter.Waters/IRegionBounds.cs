/// <summary>
/// Rectangle edges with labels; Width has only a getter, while the four edges can be read and set.
/// </summary>
internal interface IRegionBounds : ILabelHolder, ILifecycle
{
    int Left();

    int Width();

    void Left(int p0);

    int Top();

    void Top(int p0);

    int Right();

    void Right(int p0);

    int Bottom();

    void Bottom(int p0);
}
