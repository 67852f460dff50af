/*
 * Exercises SWFastReport through its public calls. Tests fill a report with a text template,
 * parameters and data sets, then check what Save, Show, ShowPreparedReport, Design and Print
 * produce. Saving as text (format 8) serves as the probe of a report's current data. The tests
 * expect Save and Show to clear the data and Design and Print to keep it, so a second SaveText
 * gives null after clearing. Window drives modal dialogs with a WinForms timer, and Printer reads
 * the PDFs the print stub writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SWFastReportNet;
using Xunit;

public class ReportTests
{
    /// <summary>
    /// Each file gets a fresh GUID name in this temp folder, so no two tests share a file.
    /// </summary>
    private static readonly string Folder = Path.Combine(Path.GetTempPath(), "ReportTests");

    private static string NewFile(string extension)
    {
        return Path.Combine(Folder, Guid.NewGuid() + extension);
    }

    /// <summary>
    /// Builds the shared fixture: a template with [Title] and [Year] placeholders, two typed
    /// parameters, and two data sets of one row each. Goods is declared by design text and Stores
    /// by column arrays.
    /// </summary>
    private static SWFastReport Filled()
    {
        SWFastReport report = new SWFastReport();
        report.Clear();
        Directory.CreateDirectory(Folder);
        string template = NewFile(".txt");
        File.WriteAllText(template, "Отчёт [Title] за [Year]\n");
        report.SetFileName(template);
        report.AddParameter("Title", "Остатки", typeof(string));
        report.AddParameter("Year", "2026", typeof(int));
        report.AddDataSetForDesign("Goods", "Name\nQty;dt_integer");
        report.AddDataSetRow("Goods", Row("Name", "Чай", "Qty", "3"));
        report.AddDataSet("Stores", new[] { "City" }, new[] { typeof(string) });
        report.AddDataSetRow("Stores", Row("City", "Москва"));
        return report;
    }

    /// <summary>
    /// Expected text save of Filled: the filled template line, then for each data set its name, a
    /// tab-separated header and its rows, and a closing form feed line.
    /// </summary>
    private static readonly string[] FilledLines = { "Отчёт Остатки за 2026", "Goods", "Name\tQty", "Чай\t3", "Stores", "City", "Москва", "\f" };

    // The lines that Save as text (format 8) writes, or null when it writes nothing.
    private static string[] SaveText(SWFastReport report)
    {
        // Save is given a .frp name but writes the text under .txt, so the extension is swapped
        // before reading; no file means null.
        string file = NewFile(".frp");
        report.Save(file, 8);
        file = Path.ChangeExtension(file, ".txt");
        return File.Exists(file) ? File.ReadAllLines(file) : null;
    }

    private static SWFastReport Empty()
    {
        SWFastReport report = new SWFastReport();
        report.Clear();
        return report;
    }

    /// <summary>
    /// Takes names and values in alternating order: Row("Name", "Чай", "Qty", "3") gives Name → Чай
    /// and Qty → 3. An odd count runs past the array and throws, and a repeated name makes Add
    /// throw.
    /// </summary>
    private static Dictionary<string, object> Row(params object[] namesAndValues)
    {
        Dictionary<string, object> row = new Dictionary<string, object>();
        for (int i = 0; i < namesAndValues.Length; i += 2)
            row.Add((string)namesAndValues[i], namesAndValues[i + 1]);
        return row;
    }

    [Fact]
    public void FilledReportShowsEveryValueAndSaveClearsTheData()
    {
        SWFastReport report = Filled();
        Assert.Equal(FilledLines, SaveText(report));
        Assert.Null(SaveText(report));
    }

    /// <summary>
    /// Maps each format number to the extension it writes, in the case written, plus a marker
    /// expected in the content; formats 0 and 11 both give .frp.
    /// </summary>
    [Theory]
    [InlineData(0, ".frp", "Отчёт Остатки за 2026")]
    [InlineData(1, ".pdf", "%PDF-1.4")]
    [InlineData(2, ".html", "<td>Отчёт Остатки за 2026</td>")]
    [InlineData(3, ".RTF", "{\\rtf1")]
    [InlineData(4, ".XML", "<Data ss:Type=\"String\">Чай</Data>")]
    [InlineData(5, ".XLSX", "xl/worksheets/sheet1.xml")]
    [InlineData(6, ".PPTX", "ppt/slides/slide1.xml")]
    [InlineData(7, ".CSV", "\"Чай\";\"3\"")]
    [InlineData(8, ".txt", "Чай\t3")]
    [InlineData(9, ".jpg", "JFIF")]
    [InlineData(10, ".png", "PNG")]
    [InlineData(11, ".frp", "Отчёт Остатки за 2026")]
    public void SaveWritesEachFormatUnderItsName(int format, string extension, string content)
    {
        string file = NewFile(".frp");
        Filled().Save(file, format);
        Assert.Contains(content, File.ReadAllText(Path.ChangeExtension(file, extension)));
    }

    [Fact]
    public void SaveWritesNothingForAnEmptyPathOrOneWithNoFolder()
    {
        SWFastReport report = Filled();
        // Neither an empty path nor a bare file name writes anything, and the data survives both
        // calls, as the final SaveText shows.
        report.Save("", 8);
        report.Save("NoFolder.frp", 8);
        Assert.False(File.Exists("NoFolder.txt"));
        Assert.Equal(FilledLines, SaveText(report));
    }

    [Fact]
    public void ParametersAndRowsAreCoercedToTheirTypes()
    {
        SWFastReport report = Empty();
        // With no template file at this path, the text lists each parameter as "Name: value"
        // instead of a filled template line.
        report.SetFileName(NewFile(".missing"));
        report.AddParameter("Int", "12", typeof(int));
        report.AddParameter("BadInt", "abc", typeof(int));
        report.AddParameter("BadDecimal", "abc", typeof(decimal));
        report.AddParameter("Text", "abc", typeof(string));
        report.AddDataSet("T", new[] { "I", "D", "S" }, new[] { typeof(int), typeof(decimal), typeof(string) });
        report.AddDataSetRow("T", Row("I", "x", "D", "y", "S", "z"));
        report.AddDataSetRow("T", Row("I", "5"));
        report.AddDataSetRow("Unknown", Row("I", "6"));
        // "12" becomes 12, and unparsable int or decimal values become 0 while strings stay as
        // given. Missing row cells are blank ("5\t\t"), and a row for an unknown data set is
        // dropped.
        Assert.Equal(new[] { "Int: 12", "BadInt: 0", "BadDecimal: 0", "Text: abc", "T", "I\tD\tS", "0\t0\tz", "5\t\t", "\f" }, SaveText(report));
    }

    [Fact]
    public void FirstOfADuplicateNameWins()
    {
        SWFastReport report = Empty();
        report.AddParameter("P", 1, typeof(int));
        report.AddParameter("P", 2, typeof(int));
        // With null types, column A defaults to string. The later design call reuses the name T,
        // so column B is never added and the row's B value is dropped.
        report.AddDataSet("T", new[] { "A" }, null);
        report.AddDataSetForDesign("T", "B");
        report.AddDataSetRow("T", Row("A", "a", "B", "b"));
        Assert.Equal(new[] { "P: 1", "T", "A", "a", "\f" }, SaveText(report));
    }

    [Fact]
    public void ColumnTypesComeFromNameTypeLinesOrDefaultToString()
    {
        SWFastReport report = Empty();
        // Design text has one column per line, as "Name;type", with type words matched regardless
        // of case. Qty and Price turn "x" into 0, while Day and untyped Name keep "x". The
        // trailing newline adds no column.
        report.AddDataSetForDesign("D", "Qty;dt_integer\nName\nPrice;DT_DECIMAL\nDay;dt_date\n");
        report.AddDataSetRow("D", Row("Qty", "x", "Name", "x", "Price", "x", "Day", "x"));
        // Types has one entry for two columns, so B falls back to string and keeps "y".
        report.AddDataSet("S", new[] { "A", "B" }, new[] { typeof(int) });
        report.AddDataSetRow("S", Row("A", "x", "B", "y"));
        Assert.Equal(new[] { "D", "Qty\tName\tPrice\tDay", "0\tx\t0\tx", "S", "A\tB", "0\ty", "\f" }, SaveText(report));
    }

    /// <summary>
    /// Flattens the text of a form's controls, replacing each TreeView by all its node texts, depth
    /// first.
    /// </summary>
    private static IEnumerable<string> Texts(Control.ControlCollection controls)
    {
        return controls.Cast<Control>().SelectMany(control => control is TreeView tree ? Nodes(tree.Nodes) : new[] { control.Text });
    }

    private static IEnumerable<string> Nodes(TreeNodeCollection nodes)
    {
        return nodes.Cast<TreeNode>().SelectMany(node => new[] { node.Text }.Concat(Nodes(node.Nodes)));
    }

    // The title and the text of the modal window that show opens; the window is closed.
    private static string[] Window(Action show)
    {
        string[] seen = null;
        // This WinForms timer ticks on the UI thread through the modal dialog's message loop while
        // show() blocks. The first tick that finds a modal form records its title and text and
        // closes it, so that show returns. If no modal form opens, seen stays null.
        using (Timer timer = new Timer { Interval = 200 })
        {
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (form == null)
                    return;
                timer.Stop();
                seen = new[] { form.Text, string.Join("\n", Texts(form.Controls)) };
                form.Close();
            };
            timer.Start();
            show();
        }
        return seen;
    }

    [Fact]
    public void ShowPreviewsTheReportAndClearsTheData()
    {
        SWFastReport report = Filled();
        string[] window = Window(report.Show);
        Assert.Equal(FilledLines, window[1].Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        Assert.Null(SaveText(report));
    }

    [Fact]
    public void ShowPreparedReportPreviewsTheFileUnderNameAndFile()
    {
        string file = NewFile(".fpx");
        Filled().Save(file, 0);
        // A fresh report opens the saved prepared file; the window title is the given name
        // followed by the file name in brackets.
        string[] window = Window(() => new SWFastReport().ShowPreparedReport(file, "Остатки"));
        Assert.Equal("Остатки [" + Path.GetFileName(file) + "]", window[0]);
        Assert.Contains("Чай\t3", window[1]);
    }

    [Fact]
    public void DesignShowsTablesColumnsParametersAndTemplate()
    {
        SWFastReport report = Filled();
        string[] window = Window(report.Design);
        // Design shows the template text, then a Data tree of data sets with "column: type"
        // entries, then the parameters with their types.
        Assert.Equal(new[] { "Отчёт [Title] за [Year]", "Data", "Goods", "Name: System.String", "Qty: System.Int32", "Stores", "City: System.String",
            "Parameters", "Title: System.String", "Year: System.Int32" }, window[1].Split('\n'));
        Assert.Equal(FilledLines, SaveText(report));
    }

    [Fact]
    public void PrintPrintsTheCopiesAndKeepsTheData()
    {
        SWFastReport report = Filled();
        string printed = string.Concat(Printer.Print(() => report.Print("PDF", 2)));
        // Splitting on "Москва" yields one more piece than there are matches, so two copies give
        // 2.
        Assert.Equal(2, printed.Split(new[] { "Москва" }, StringSplitOptions.None).Length - 1);
        Assert.Contains("Отчёт Остатки за 2026", printed);
        Assert.Equal(FilledLines, SaveText(report));
    }

    [Fact]
    public void PrintOnAnUnknownPrinterPrintsNothing()
    {
        SWFastReport report = Filled();
        // Waits only 10 seconds; an empty list means no PDF appeared.
        Assert.Empty(Printer.Print(() => report.Print("NoSuchPrinter"), 10));
    }
}
