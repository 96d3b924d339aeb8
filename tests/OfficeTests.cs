/*
 * Runs xUnit checks against the book.xlsx and deck.pptx fixtures in the working directory. Each
 * test opens its own temporary copy, so saves and overwrites never touch the fixtures. The tests
 * cover sheet order and lookup, saving to a new path and over the source, counting and adding
 * slides, errors for unknown sheets and the wrong document kind, and how Workbook.Checked refuses
 * bad response JSON.
 */
namespace A4Office.Tests;

using Xunit;

public sealed class OfficeTests
{
    /// <summary>
    /// Each call gets a new temporary directory, so every copy keeps the fixture's file name
    /// without colliding.
    /// </summary>
    private static string Copy(string fixture)
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, fixture);
        File.Copy(fixture, path);
        return path;
    }

    [Fact]
    public void OpenListsSheetsInWorkbookOrder()
    {
        using Workbook book = Workbook.Open(Copy("book.xlsx"));
        Assert.Equal(["Summary", "Data"], book.SheetNames);
        Assert.Equal("Data", book.Sheet("Data").Name);
        // Summary is listed first yet lives in sheet2.xml, so Path follows the package's parts
        // rather than the listed order.
        Assert.Equal("xl/worksheets/sheet2.xml", book.Sheet("Summary").Path);
    }

    [Fact]
    public void RecalculateIsAccepted()
    {
        using Workbook book = Workbook.Open(Copy("book.xlsx"));
        Assert.Same(book, book.Recalculate());
    }

    [Fact]
    public void WorkbookSavesToPathAndOverSource()
    {
        string source = Copy("book.xlsx");
        using Workbook book = Workbook.Open(source);
        string copy = book.Save(source + ".copy.xlsx");
        Assert.Equal(File.ReadAllBytes("book.xlsx"), File.ReadAllBytes(copy));
        // Overwriting the source first shows that Save without a path rewrites the file from the
        // document held open.
        File.WriteAllText(source, "changed");
        Assert.Equal(source, book.Save());
        Assert.Equal(File.ReadAllBytes("book.xlsx"), File.ReadAllBytes(source));
    }

    [Fact]
    public void PresentationCountsAddsAndSavesSlides()
    {
        string source = Copy("deck.pptx");
        using Presentation deck = Presentation.Open(source);
        Assert.Equal(2, deck.SlideCount);
        Assert.Equal(3, deck.AddSlide().SlideCount);
        File.WriteAllText(source, "changed");
        Assert.Equal(source, deck.Save());
        // Both saves still match the two-slide fixture, even though AddSlide reported three
        // slides.
        Assert.Equal(File.ReadAllBytes("deck.pptx"), File.ReadAllBytes(deck.Save(source + ".copy.pptx")));
        Assert.Equal(File.ReadAllBytes("deck.pptx"), File.ReadAllBytes(source));
    }

    [Fact]
    public void WrongKindOrUnknownSheetThrows()
    {
        using Workbook book = Workbook.Open(Copy("book.xlsx"));
        Assert.Equal("sheet Chart not found", Assert.Throws<OfficeException>(() => book.Sheet("Chart")).Message);
        // Each document kind rejects the other's handshake, each with its own message.
        Assert.Equal("workbook handshake has no subsetId", Assert.Throws<OfficeException>(() => Workbook.Open(Copy("deck.pptx"))).Message);
        Assert.Equal("presentation handshake is incompatible", Assert.Throws<OfficeException>(() => Presentation.Open(Copy("book.xlsx"))).Message);
    }

    [Theory]
    [InlineData("null", "save: empty JSON")]
    [InlineData("{}", "save was refused")]
    [InlineData("{\"ok\":false}", "save was refused")]
    public void CheckedRefusesBadResponses(string response, string message)
    {
        // A literal null and any object without a true ok are both refused, with messages that
        // begin with the operation name.
        Assert.Equal(message, Assert.Throws<OfficeException>(() => Workbook.Checked(response, "save")).Message);
    }
}
