using System.Text;

namespace EdiCenter.Tests;

/// <summary>The shipping-list and label PDFs the tests put on the FTP server, and the pages of a PDF the site sends.</summary>
public static class PdfFile
{
    /// <summary>A PDF of that many pages, each showing text.</summary>
    public static byte[] Make(string text, int pages = 1)
    {
        var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
        var kids = new List<string>();
        for (int p = 1; p <= pages; p++)
        {
            var content = $"BT /F1 12 Tf 72 720 Td ({text}) Tj ET";
            kids.Add($"{objects.Count + 1} 0 R");
            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents {objects.Count + 2} 0 R /Resources << /Font << /F1 3 0 R >> >> >>");
            objects.Add($"<< /Length {content.Length} >>\nstream\n{content}\nendstream");
        }
        objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {pages} >>";
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Count; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }

    /// <summary>The page count of a whole PDF, parsed by iTextSharp; a PDF cut short fails to parse.</summary>
    public static int Pages(byte[] pdf) => new iTextSharp.text.pdf.PdfReader(pdf).NumberOfPages;
}
