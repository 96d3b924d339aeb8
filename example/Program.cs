/*
 * Lists a workbook's sheets, recalculates it and saves a copy, then adds a slide to a presentation
 * and saves that copy; paths come from args.
 */
using A4Office;

using (Workbook book = Workbook.Open(args[0]))
{
    foreach (string name in book.SheetNames)
    {
        Console.WriteLine(book.Sheet(name).Name);
    }

    book.Recalculate();
    Console.WriteLine(book.Save(Path.ChangeExtension(args[0], ".copy.xlsx")));
}

using (Presentation deck = Presentation.Open(args[1]))
{
    Console.WriteLine(deck.SlideCount);
    deck.AddSlide();
    Console.WriteLine(deck.SlideCount);
    Console.WriteLine(deck.Save(Path.ChangeExtension(args[1], ".copy.pptx")));
}
