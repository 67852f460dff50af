/*
 * xUnit tests that drive the interop layer through raw pointers to stack values. Each wide string
 * is built with Module1.Sysstr2WString before it is handed to the print classes. Print results are
 * checked against what Printer.Print returns for the action it runs. The XML tests go through
 * Module1's single static writer, so they rely on no other test leaving a document open. The list
 * test lays a 20-byte block, the size of CXLSList, over five ints.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Clr.interop;
using Xunit;

public unsafe class ModuleTests
{
    /// <summary>
    /// Only a unique path is built; no file is created. Passing it on unwritten therefore gives a
    /// missing file.
    /// </summary>
    private static string TempFile(string extension)
    {
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
    }

    private static bool PrintImage(string image, string printer)
    {
        tWString stImage, stPrinter;
        Module1.Sysstr2WString(&stImage, image);
        Module1.Sysstr2WString(&stPrinter, printer);
        return new XPrintImage().PrintImage(&stImage, &stPrinter);
    }

    private static bool PrintFile(string file, string printer, bool bOEM)
    {
        tWString stFile, stPrinter;
        Module1.Sysstr2WString(&stFile, file);
        Module1.Sysstr2WString(&stPrinter, printer);
        return new XPrintFile().PrintFile(&stFile, &stPrinter, bOEM);
    }

    [Fact]
    public void PrintImagePrintsAPage()
    {
        string image = TempFile(".png");
        using (Bitmap bitmap = new Bitmap(200, 100))
        {
            bitmap.Save(image);
        }
        bool result = false;
        // The result is caught in the closure because Printer.Print runs the call itself. Exactly
        // one item is expected back.
        Assert.Single(Printer.Print(() => result = PrintImage(image, "PDF")));
        Assert.True(result);
    }

    [Fact]
    public void PrintFilePrintsCp1251TextOnPages()
    {
        string file = TempFile(".txt");
        File.WriteAllLines(file, Enumerable.Range(1, 100).Select(i => "Строка " + i), Encoding.GetEncoding(1251));
        bool result = false;
        string text = Printer.Print(() => result = PrintFile(file, "PDF", false)).Single();
        Assert.True(result);
        // The line break is part of the check, because "Строка 1" alone would also match inside
        // "Строка 10".
        Assert.Contains("Строка 1\n", text);
        Assert.Contains("Строка 100", text);
        // More than two parts means at least two form feeds, so the hundred lines must span
        // several pages.
        Assert.True(text.Split('\f').Length > 2);
    }

    [Fact]
    public void PrintFileReadsCp866WhenOem()
    {
        string file = TempFile(".txt");
        // With bOEM true the bytes are expected to be read as code page 866, not 1251.
        File.WriteAllText(file, "Досовский текст", Encoding.GetEncoding(866));
        Assert.Contains("Досовский текст", Printer.Print(() => PrintFile(file, "PDF", true)).Single());
    }

    [Fact]
    public void PrintingFailsForAnUnknownPrinterOrAMissingFile()
    {
        string file = TempFile(".txt");
        File.WriteAllText(file, "text");
        // Four refusals: a known file with an unknown printer, a missing text file, a text file
        // given as an image with an unknown printer, and a missing image.
        Assert.False(PrintFile(file, "NoSuchPrinter", false));
        Assert.False(PrintFile(TempFile(".txt"), "PDF", false));
        Assert.False(PrintImage(file, "NoSuchPrinter"));
        Assert.False(PrintImage(TempFile(".png"), "PDF"));
    }

    [Fact]
    public void WideStringsAreMadeCopiedAndDestroyed()
    {
        tWString original, copy;
        Module1.Sysstr2WString(&original, "Привет");
        Module1.Sysstr2WString(&copy, "old");
        // CopyFrom must release "old" and take its own copy, since original is destroyed right
        // after.
        tWString.CopyFrom(&copy, &original);
        tWString.Destroy(&original);
        Assert.Equal(0u, Module1.Len(&original));
        Assert.Equal(6u, Module1.Len(&copy));
        Assert.Equal("Привет", new string(Module1.WString_GetText((sbyte*)&copy)));
        tWString.Destroy(&copy);
        // After Destroy the text pointer is null, and new string on a null char pointer gives an
        // empty string.
        Assert.Equal("", new string(Module1.WString_GetText((sbyte*)&copy)));
    }

    [Fact]
    public void HGlobalStringMarshalerGivesTheTextUntilItsContextIsDisposed()
    {
        char* text;
        using (marshal_context context = new marshal_context())
        {
            // Registering on the context's clean-up list ties the marshaler's text to the
            // context's lifetime. At 805 the marshaler is disposed on its own instead.
            context._clean_up_list.AddLast(new HGlobalStringMarshaler(&text, "Текст"));
            Assert.Equal("Текст", new string(text));
        }
        using (new HGlobalStringMarshaler(&text, "abc"))
        {
            Assert.Equal("abc", new string(text));
        }
    }

    [Fact]
    public void ModuleUninitializerRunsHandlersWhenTheDomainUnloads()
    {
        string file = TempFile(".txt");
        // The new domain reuses this domain's setup so it can load the test assembly. The file
        // path travels through SetData because AddHandler is a static callback with no captured
        // state.
        AppDomain domain = AppDomain.CreateDomain("unload", null, AppDomain.CurrentDomain.SetupInformation);
        domain.SetData("file", file);
        domain.DoCallBack(AddHandler);
        Assert.False(File.Exists(file));
        AppDomain.Unload(domain);
        Assert.True(File.Exists(file));
    }

    private static void AddHandler()
    {
        string file = (string)AppDomain.CurrentDomain.GetData("file");
        CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler((sender, e) => File.WriteAllText(file, "unloaded"));
    }

    [Fact]
    public void XmlEndFunctionsCloseTheElementAndWriteTheFile()
    {
        string file = TempFile(".xml");
        tDataBox result;
        Assert.True(Module1.SW_XML_WriteStartDocument(file));
        Assert.True(Module1.SW_XML_WriteStartElement("Root"));
        Assert.True(Module1.SW_XML_WriteStartElement("Item"));
        Module1.XML_CreateElement_End(null, null, null, &result);
        Assert.Equal(tDataType.dtInteger, result.DataType);
        Assert.Equal(1, result.iValue);
        Module1.XML_CreateFile_End(null, null, null, &result);
        Assert.Equal(1, result.iValue);
        // Root was still open, yet the file parses, so ending the file must close every open
        // element. Item is expected to be Root's only child.
        Assert.Equal("Item", XDocument.Load(file).Root.Elements().Single().Name.LocalName);
    }

    [Fact]
    public void XmlEndFunctionsGiveZeroWhenNothingIsOpen()
    {
        tDataBox result;
        // Expects zero because no document is open here, which needs every earlier test to have
        // ended its document.
        Module1.XML_CreateElement_End(null, null, null, &result);
        Assert.Equal(0, result.iValue);
        Module1.XML_CreateFile_End(null, null, null, &result);
        Assert.Equal(0, result.iValue);
    }

    [Fact]
    public void Sysstr2WCharCopiesTheTextOrGivesNull()
    {
        char* text = Module1.Sysstr2WChar("Текст");
        Assert.Equal("Текст", new string(text));
        // Five characters are followed by a terminator at index 5.
        Assert.Equal('\0', text[5]);
        Module1.FreeArray((sbyte*)text);
        Assert.True(Module1.Sysstr2WChar("") == null);
        Assert.True(Module1.Sysstr2WChar(null) == null);
    }

    [Fact]
    public void XlsListCountsGrowAndAreClearedAndParserCountIsRead()
    {
        // data[3] and data[4] are the uints at offsets 12 and 16, the same counts that
        // CXLSList_Clear zeroes.
        int* data = stackalloc int[5];
        CXLSList* list = Module1.CXLSList_Construct((CXLSList*)data);
        Module1.CXLSList_SetRowCount(list, 5);
        // Setting the row count to 3 after 5 leaves 5, so the counts only grow.
        Module1.CXLSList_SetRowCount(list, 3);
        Module1.CXLSList_SetColCount(list, 4);
        Assert.Equal(5, data[3]);
        Assert.Equal(4, data[4]);
        Module1.CXLSList_Destruct(list);
        Assert.Equal(0, data[3] + data[4]);
        data[4] = 7;
        // The same block read as a parser is expected to yield the int at offset 16 as its count:
        // 7.
        Assert.Equal(7, Module1.CXLSParser_GetCount((CXLSParser*)data));
    }
}
