namespace A4Office;

/// <summary>
/// An error reported by a workbook or presentation, such as a refused request.
/// </summary>
public sealed class OfficeException : Exception
{
    public OfficeException(string message)
        : base(message)
    {
    }
}
