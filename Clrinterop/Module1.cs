internal unsafe partial class Module1
{
    /// <summary>
    /// Reads the first four bytes of the string structure as a signed length and reinterprets it as
    /// unsigned.
    /// </summary>
    internal static uint Len(tWString* S)
    {
        return (uint)(*(int*)S);
    }

    internal static bool XML_CreateFile_End(XContext* Context, tProjectItem* pProcedurePI, tUID* uidContext, tDataBox* dbResult)
    {
        // The result is 1 when ending the document succeeds and 0 otherwise; the method itself
        // returns true either way.
        DataBox_Reset(dbResult, tDataType.dtInteger, -1, -1);
        DataBox_SetInt(dbResult, SW_XML_WriteEndDocument() ? 1 : 0);
        return true;
    }

    internal static bool XML_CreateElement_End(XContext* Context, tProjectItem* pProcedurePI, tUID* uidContext, tDataBox* dbResult)
    {
        DataBox_Reset(dbResult, tDataType.dtInteger, -1, -1);
        DataBox_SetInt(dbResult, SW_XML_WriteEndElement() ? 1 : 0);
        return true;
    }

    /// <summary>
    /// Returns null for a null or empty string; otherwise it allocates the characters plus one
    /// terminator, two bytes each.
    /// </summary>
    internal static char* Sysstr2WChar(string sysstr_stResult)
    {
        char* wideText = null;
        if (sysstr_stResult != null && sysstr_stResult.Length > 0)
        {
            char[] chars = sysstr_stResult.ToCharArray();
            uint charCount = (uint)(chars.Length + 1);
            // Doubling a count above 0x7FFFFFFF would overflow, so the size saturates instead;
            // "abc" gives 4 units and 8 bytes.
            uint byteCount = charCount <= 0x7FFFFFFFu ? charCount * 2u : uint.MaxValue;
            wideText = (char*)AllocateArray(byteCount);
            int index = 0;
            while (index < chars.Length)
            {
                wideText[index] = chars[index];
                index++;
            }
            wideText[index] = '\0';
        }
        return wideText;
    }

    internal static CXLSList* CXLSList_Construct(CXLSList* list)
    {
        // Zeroes five consecutive 32-bit fields at offsets 0 through 16.
        byte* data = (byte*)list;
        *(int*)data = 0;
        *(int*)(data + 4) = 0;
        *(int*)(data + 8) = 0;
        *(int*)(data + 12) = 0;
        *(int*)(data + 16) = 0;
        return list;
    }

    internal static void CXLSList_Destruct(CXLSList* list)
    {
        CXLSList_Clear(list);
    }

    internal static void CXLSList_SetRowCount(CXLSList* list, uint iRowCount)
    {
        // The row count at offset 12 only grows: setting 10 and then 5 leaves 10.
        uint* rowCount = (uint*)((byte*)list + 12);
        if (*rowCount < iRowCount)
        {
            *rowCount = iRowCount;
        }
    }

    /// <summary>
    /// Unlike rows, the column count is overwritten unconditionally.
    /// </summary>
    internal static void CXLSList_SetColCount(CXLSList* list, uint iColCount)
    {
        *(uint*)((byte*)list + 16) = iColCount;
    }

    internal static int CXLSParser_GetCount(CXLSParser* parser)
    {
        return *(int*)((byte*)parser + 16);
    }
}
