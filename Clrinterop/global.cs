/*
 * Prints through System.Drawing.Printing on behalf of native callers, and supplies the marshaling
 * helpers and the module-unload hook these need. XPrintImage and XPrintFile take tWString
 * pointers, turn them into managed strings through Module1.WString_GetText, then set up a
 * PrintDocument whose PrintPage handler reads state left in fields by the calling method. Both
 * public print methods report any exception as a false return instead of letting it reach native
 * code. ModuleUninitializer keeps a stack of cleanup handlers and runs them under a lock when the
 * application domain unloads or the process exits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using Microsoft.VisualC;


/// <summary>
/// A 16-byte native string value whose copy and destroy operations pass its address, as a byte
/// pointer, to the Module1 routines.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 0x10)]
[NativeCppClass]
[MiscellaneousBits(64)]
[DebugInfoInPDB]
internal unsafe struct tWString
{
    
    
    [SpecialName]
    public static void CopyFrom(tWString* target, tWString* source)
    {
        
        Module1.WString_CopyFrom((sbyte*)target, (sbyte*)source);
    }
    
    [SpecialName]
    public static void Destroy(tWString* target)
    {
        
        Module1.WString_Destroy((sbyte*)target);
    }

}

 
namespace Clr.interop
{
    internal class context_node_base
    {
        
        public context_node_base()
        {
        }

        /// <summary>
        /// Static and initialised to true, so every derived node reports that it needs a context.
        /// </summary>
        public static bool _Needs_Context = true;
    }

    internal class marshal_context : IDisposable
    {
        
        public marshal_context()
        {
        }

        /// <summary>
        /// Entries that do not implement IDisposable are skipped without error, so the list may
        /// hold any object.
        /// </summary>
        private void DisposeCleanUpList()
        {
            
            foreach (object current in this._clean_up_list)
            {
                IDisposable disposable = current as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }
        
        
        /// <summary>
        /// When disposing is false nothing is released, because the listed objects may already have
        /// been finalized.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            
            if (disposing)
            {
                this.DisposeCleanUpList();
            }
        }
        
        public void Dispose()
        {
            
            // The finalizer is suppressed only after the cleanup has run.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

    }

    internal class NativeBuffer : context_node_base, IDisposable
    {

        private unsafe void ReleaseBuffer()
        {
            
            Module1.FreeArray(this._ptr);
        }

        private unsafe void ReleaseBufferOnFinalize()
        { 
            
            Module1.FreeArray(this._ptr);
        }
        
        
        
        /// <summary>
        /// Both branches call FreeArray on _ptr; the finalizer path goes through
        /// ReleaseBufferOnFinalize.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            
            if (disposing)
            {
                Module1.FreeArray(this._ptr);
            }
            else
            {
                this.ReleaseBufferOnFinalize();
            }
        }
        
        public void Dispose()
        {
            
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        
        
        ~NativeBuffer()
        {
            this.Dispose(false);
        }

        private unsafe sbyte* _ptr;

    }

    internal class HGlobalStringMarshaler : context_node_base, IDisposable
    {
        
        /// <summary>
        /// StringToHGlobalUni allocates an unmanaged, null-terminated UTF-16 copy and writes its
        /// address into the caller's slot. That pointer stays valid until this object is disposed
        /// or finalized. A null string gives IntPtr.Zero, which the free paths check for.
        /// </summary>
        public unsafe HGlobalStringMarshaler(char** _to_object, string _from_object)
        {
            
            this._ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*)this._ip.ToPointer();
        }

        private void FreeString()
        {
            if (this._ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this._ip);
            }
        }
        
        private void FreeStringOnFinalize()
        {
            if (this._ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this._ip);
            }
        }
        
        
        
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            
            if (disposing)
            {
                if (this._ip != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(this._ip);
                }
            }
            else
            {
                this.FreeStringOnFinalize();
            }
        }

        public void Dispose()
        {
            
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        
        
        ~HGlobalStringMarshaler()
        {
            this.Dispose(false);
        }

        private IntPtr _ip;

    }

}

namespace std
{
    [NativeCppClass]
    [DebugInfoInPDB]
    [MiscellaneousBits(64)]
    internal struct NativeCppBase
    {
        
        /// <summary>
        /// Has no body, so assigning one NativeCppBase from another copies nothing.
        /// </summary>
        [SpecialName]
        public static unsafe void AssignFrom(NativeCppBase* target, NativeCppBase* source)
        {
        }

    }
}

unsafe class XPrintImage
{
    /// <summary>
    /// Static, so the path set by PrintImage is what PrintPage reads while Print runs; every
    /// instance shares it.
    /// </summary>
    public static string m_stImageName = null;

    
    public XPrintImage()
    {
    }
    
    
    [return: MarshalAs(UnmanagedType.U1)]
    public bool PrintImage(tWString* stImageName, tWString* stPrinterName)
    {
        try
        {
            string printerName = new string(Module1.WString_GetText((sbyte*)stPrinterName));
            XPrintImage.m_stImageName = new string(Module1.WString_GetText((sbyte*)stImageName));
            PrintDocument printDocument = new PrintDocument();
            printDocument.PrintPage += new PrintPageEventHandler(this.PrintPage);
            // An empty or null printer name leaves the document on the default printer. A named
            // printer that the settings report as invalid ends the call with false before anything
            // is printed.
            if (!string.IsNullOrEmpty(printerName))
            {
                printDocument.PrinterSettings.PrinterName = printerName;
                if (!printDocument.PrinterSettings.IsValid)
                {
                    return false;
                }
            }
            // Print raises PrintPage before it returns, so m_stImageName still holds this call's
            // path while the handler runs.
            printDocument.Print();
            
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
    
    public void PrintPage(object o, PrintPageEventArgs e)
    {
        
        try
        {
            // The image is drawn at the page origin (0,0) rather than at the margin bounds, and
            // only a single page is produced because HasMorePages is never set.
            Image image = Image.FromFile(XPrintImage.m_stImageName);
            e.Graphics.DrawImage(image, new PointF(0f, 0f));
            image.Dispose();
        }
        catch (Exception)
        {
            // A missing or unreadable image cancels the job; the error reaches PrintImage, which
            // returns false.
            e.Cancel = true;
            throw;
        }
    }
    
     
}
/// <summary>
/// Prints a text file line by line. The reader and font are fields because PrintFile opens them and
/// pd_PrintPage consumes them across page events.
/// </summary>
unsafe class XPrintFile
{ 
    private Font m_PrintFont;

    private StreamReader m_StreamToPrint;

    
    [return: MarshalAs(UnmanagedType.U1)]
    public bool PrintFile(tWString* stFileName, tWString* stPrinterName, [MarshalAs(UnmanagedType.U1)] bool bOEM)
    {
        try
        {
            string printerName = new string(Module1.WString_GetText((sbyte*)stPrinterName));
            Encoding encoding;
            // Selects code page 866 when bOEM is set and code page 1251 otherwise; the file is
            // decoded with that page.
            if (bOEM)
            {
                encoding = Encoding.GetEncoding(866);
            }
            else
            {
                encoding = Encoding.GetEncoding(1251);
            }
            this.m_StreamToPrint = new StreamReader(new string(Module1.WString_GetText((sbyte*)stFileName)), encoding);
            // The inner finally closes the reader and disposes the font on every exit, including
            // the early false return for an invalid printer.
            try
            {
                this.m_PrintFont = new Font("Arial", 10f);
                PrintDocument printDocument = new PrintDocument();
                printDocument.PrintPage += new PrintPageEventHandler(this.pd_PrintPage);
                if (!string.IsNullOrEmpty(printerName))
                {
                    printDocument.PrinterSettings.PrinterName = printerName;
                    if (!printDocument.PrinterSettings.IsValid)
                    {
                        return false;
                    }
                }
                printDocument.Print();
            }
            finally
            {
                this.m_StreamToPrint.Close();
                this.m_PrintFont?.Dispose();
            }
            
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    
    private void pd_PrintPage(object sender, PrintPageEventArgs ev)
    {
        string text = null;
        
        float leftMargin = ev.MarginBounds.Left;
        float topMargin = ev.MarginBounds.Top;
        float pageHeight = ev.MarginBounds.Height;
        int count = 0;
        // A fractional count of lines that fit in the margin height. For example, a 1000-unit
        // margin with 16-unit lines gives 62.5.
        float linesPerPage = pageHeight / this.m_PrintFont.GetHeight(ev.Graphics);
        if (0.0 < linesPerPage)
        {
            // The loop stops at end of file or when count reaches linesPerPage. With 62.5, counts
            // 0 to 62 pass the test, so 63 lines are drawn, the last one at top + 992.
            do
            {
                text = this.m_StreamToPrint.ReadLine();
                if (text == null)
                {
                    break;
                }
                float yPos = topMargin + count * this.m_PrintFont.GetHeight(ev.Graphics);
                ev.Graphics.DrawString(text, this.m_PrintFont, Brushes.Black, leftMargin, yPos, new StringFormat());
                count++;
            }
            while (count < linesPerPage);
        }
        // A non-null text means the loop stopped on the line limit, so another page is requested.
        // If the reader is then at end of file, the next call reads null at once and clears
        // HasMorePages.
        if (text != null)
        {
            ev.HasMorePages = true;
        }
        else
        {
            ev.HasMorePages = false;
        }
    }
}




namespace CrtImplementationDetails
{
    internal class ModuleUninitializer : Stack
    {
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
	
            // Monitor.Enter sets flag only once the lock is taken, so the finally block exits only
            // a lock that is held.
            var flag = false;
    
            RuntimeHelpers.PrepareConstrainedRegions();
            try {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref flag);
                // Prepares the handler for constrained execution before it is stored, so it can
                // run during unload.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            } finally {
                if (flag) {
                    Monitor.Exit(@lock);
                }
            }
 
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock is created before the singleton, whose constructor subscribes the unload
            // handler.
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }
        private static object @lock;
        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            var singletonDomainUnload = new EventHandler(SingletonDomainUnload);
            // Subscribed to both DomainUnload and ProcessExit, so each of these events that fires
            // runs the stored handlers.
            AppDomain.CurrentDomain.DomainUnload += singletonDomainUnload;
            AppDomain.CurrentDomain.ProcessExit += singletonDomainUnload;
        }

        [SecurityCritical, PrePrepareMethod]
        private void SingletonDomainUnload(Object source, EventArgs arguments)
        {
 
            var flag = false;
    
            RuntimeHelpers.PrepareConstrainedRegions();
            try {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref flag);
                // Stack enumerates from the top, so handlers run in reverse order of AddHandler:
                // the most recently added runs first.
                IEnumerator enumerator = GetEnumerator();
                try {
                    while (enumerator.MoveNext()) {
                        var handler = (EventHandler)enumerator.Current;
                        handler.Invoke(source, arguments);
                    }
                } finally {
                    var disposable = enumerator as IDisposable;
                    if (disposable != null) {
                        disposable.Dispose();
                    }
                }
            } finally {
                if (flag) {
                    Monitor.Exit(@lock);
                }
            }
 
        }


    } // class ModuleUninitializer





}
