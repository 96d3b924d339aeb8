namespace A4Office;

/// <summary>
/// One sheet of an open workbook, found by name.
/// </summary>
public sealed class Worksheet
{
    internal Worksheet(Workbook workbook, string name, string path)
    {
        Workbook = workbook;
        Name = name;
        Path = path;
    }

    internal Workbook Workbook { get; }
    public string Name { get; }

    /// <summary>The sheet's part within the package.</summary>
    internal string Path { get; }
}
