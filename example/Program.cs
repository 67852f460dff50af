using System;

// Plays the native code that calls the module: Example <text file> <image file> <xml file>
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
    }
}
