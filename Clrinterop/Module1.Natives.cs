/*
 * Native-shaped structs plus Module1 helpers that work on them through raw pointers. The SW_XML
 * functions share one static XmlWriter and must be called in order: start document, then elements,
 * then end document. Each of them returns false on failure. Text memory comes from the HGlobal
 * heap through AllocateArray and goes back through FreeArray. A wide string owns the text pointer
 * stored at offset 8, and its length sits at offset 0.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.VisualC;

[NativeCppClass]
internal struct XContext
{
}

[NativeCppClass]
internal struct tProjectItem
{
}

[NativeCppClass]
internal struct tUID
{
}

[NativeCppClass]
internal struct CXLSParser
{
}

/// <summary>
/// Twenty bytes in all. The helpers here touch only the two uint counts at offsets 12 and 16.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
[MiscellaneousBits(64)]
[DebugInfoInPDB]
internal struct CXLSList
{
}

internal enum tDataType
{
    dtInteger
}

[StructLayout(LayoutKind.Sequential)]
[NativeCppClass]
internal struct tDataBox
{
    internal tDataType DataType;
    internal int iParam1;
    internal int iParam2;
    internal int iValue;
}

internal unsafe partial class Module1
{
    /// <summary>
    /// Null until SW_XML_WriteStartDocument succeeds, and null again once SW_XML_WriteEndDocument
    /// runs. An element call made while it is null throws NullReferenceException, which its catch
    /// turns into false.
    /// </summary>
    private static XmlWriter xmlWriter;

    internal static void DataBox_Reset(tDataBox* db, tDataType dataType, int iParam1, int iParam2)
    {
        db->DataType = dataType;
        db->iParam1 = iParam1;
        db->iParam2 = iParam2;
        db->iValue = 0;
    }

    internal static void DataBox_SetInt(tDataBox* db, int iValue)
    {
        db->iValue = iValue;
    }

    internal static bool SW_XML_WriteStartDocument(string stFileName)
    {
        try
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            xmlWriter = XmlWriter.Create(stFileName, settings);
            xmlWriter.WriteStartDocument();
            return true;
        }
        catch (Exception)
        {
            xmlWriter = null;
            return false;
        }
    }

    internal static bool SW_XML_WriteStartElement(string stName)
    {
        try
        {
            xmlWriter.WriteStartElement(stName);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    internal static bool SW_XML_WriteEndElement()
    {
        try
        {
            xmlWriter.WriteEndElement();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    internal static bool SW_XML_WriteEndDocument()
    {
        // The field is cleared before closing, so even a failing close leaves no writer open. A
        // second call then finds null and returns false.
        XmlWriter writer = xmlWriter;
        xmlWriter = null;
        try
        {
            writer.WriteEndDocument();
            writer.Close();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    internal static sbyte* AllocateArray(uint byteCount)
    {
        // The uint is widened through long, so a count above 2147483647 stays positive in the
        // IntPtr.
        return (sbyte*)Marshal.AllocHGlobal((IntPtr)(long)byteCount);
    }

    internal static void FreeArray(sbyte* p)
    {
        Marshal.FreeHGlobal((IntPtr)p);
    }

    internal static void CXLSList_Clear(CXLSList* list)
    {
        *(uint*)((byte*)list + 12) = 0;
        *(uint*)((byte*)list + 16) = 0;
    }

    // tWString: length at offset 0, text pointer at offset 8.
    internal static char* WString_GetText(sbyte* source)
    {
        return *(char**)(source + 8);
    }

    internal static void WString_Destroy(sbyte* target)
    {
        // FreeHGlobal does nothing for a null pointer, so destroying a string twice is harmless.
        FreeArray(*(sbyte**)(target + 8));
        *(int*)target = 0;
        *(char**)(target + 8) = null;
    }

    internal static void WString_CopyFrom(sbyte* target, sbyte* source)
    {
        // The text is copied into a managed string before the target is destroyed, so copying a
        // string onto itself still works.
        string text = new string(WString_GetText(source));
        WString_Destroy(target);
        Sysstr2WString((tWString*)target, text);
    }

    // Makes target, new or destroyed, hold a copy of the .NET string.
    internal static void Sysstr2WString(tWString* target, string sysstr_stValue)
    {
        *(int*)target = sysstr_stValue == null ? 0 : sysstr_stValue.Length;
        *(char**)((sbyte*)target + 8) = Sysstr2WChar(sysstr_stValue);
    }
}
