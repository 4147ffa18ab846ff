// Stand-in for the iTextSharp 5 members the preview and download pages call (PdfCopy.AddDocument)
// on top of iTextSharp.LGPLv2.Core, the served port of the 4.1.6 API: every page of the reader
// is imported into the copy, one by one.
// The class is in the global namespace, so pages that write the full type names find it too.
public static class PdfCopyExtensions
{
    public static void AddDocument(this iTextSharp.text.pdf.PdfCopy copy, iTextSharp.text.pdf.PdfReader reader)
    {
        for (int page = 1; page <= reader.NumberOfPages; page++)
            copy.AddPage(copy.GetImportedPage(reader, page));
    }
}
