/*
 * Runs the printing and XML entry points from the command line. It prints the text and image files
 * named by the first two arguments with an empty printer name. It then writes an XML file that
 * opens Report and Printed and ends them through the two XML end calls. Last, it fills an
 * SWFastReport with a title parameter and a two-row Goods table and saves it to the fourth
 * argument in the numbered format given by the fifth.
 */
using System;
using System.Collections.Generic;
using SWFastReportNet;

// Plays the rest of the program, which calls both parts:
// Example <text file> <image file> <xml file> <report file> <format code> [template]
internal static unsafe class Program
{
    private static void Main(string[] args)
    {
        tWString stText, stImage, stPrinter;
        Module1.Sysstr2WString(&stText, args[0]);
        Module1.Sysstr2WString(&stImage, args[1]);
        Module1.Sysstr2WString(&stPrinter, "");
        Console.WriteLine("PrintFile: " + new XPrintFile().PrintFile(&stText, &stPrinter, false));
        Console.WriteLine("PrintImage: " + new XPrintImage().PrintImage(&stImage, &stPrinter));

        tDataBox result;
        Module1.SW_XML_WriteStartDocument(args[2]);
        Module1.SW_XML_WriteStartElement("Report");
        Module1.SW_XML_WriteStartElement("Printed");
        Module1.XML_CreateElement_End(null, null, null, &result);
        Console.WriteLine("XML_CreateElement_End: " + result.iValue);
        Module1.XML_CreateFile_End(null, null, null, &result);
        Console.WriteLine("XML_CreateFile_End: " + result.iValue);

        SWFastReport report = new SWFastReport();
        // A template is set only when a sixth argument is given.
        if (args.Length > 5)
            report.SetFileName(args[5]);
        report.AddParameter("Title", "Остатки на складе", typeof(string));
        report.AddDataSetForDesign("Goods", "Name\nQty;dt_integer\nPrice;dt_decimal");
        report.AddDataSetRow("Goods", new Dictionary<string, object> { { "Name", "Чай" }, { "Qty", "3" }, { "Price", 12.5m } });
        report.AddDataSetRow("Goods", new Dictionary<string, object> { { "Name", "Кофе" }, { "Qty", 7 }, { "Price", 20m } });
        // int.Parse throws FormatException when the fifth argument is not a number.
        report.Save(args[3], int.Parse(args[4]));
        Console.WriteLine("Save: " + args[3] + " as format " + args[4]);
    }
}
