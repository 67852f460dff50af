/*
 * Collects report input in static fields shared by every instance: a template path, typed
 * parameters and named DataTables. It then hands that input to a FastReport report to save,
 * preview, print or design it. Callers set the template with SetFileName, add parameters with
 * AddParameter, define tables with AddDataSet or AddDataSetForDesign, and fill them with
 * AddDataSetRow; rows can only go into a table that was defined first. Each output method creates
 * a fresh Report, and PrepareData loads the template into it and registers the stored parameters
 * and tables. Nearly every failure is caught and swallowed, so methods mostly return silently
 * instead of reporting errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using FastReport.Data;
using FastReport.Export.Pdf;
using FastReport.Export.Html;
using FastReport.Export.RichText;
using FastReport.Export.Xml;
using FastReport.Utils;
using FastReport.Export.OoXML;
using FastReport.Export.Csv;
using FastReport.Export.Text;
using FastReport.Export.Image;

namespace SWFastReportNet
{
    /// <summary>
    /// Wrapper class for FastReport
    /// </summary>
    public class SWFastReport
    {

        /// <summary>
        /// File name for current report
        /// </summary>
        static private string m_stFileName = "";
        
        /// <summary>
        /// Parameters for current report
        /// </summary>
        static private Dictionary<string, ReportParameter> m_ParameterList = new Dictionary<string, ReportParameter>();
        
        /// <summary>
        /// Datasets for current report
        /// </summary>
        static private Dictionary<string, DataTable> m_DataSetList = new Dictionary<string, DataTable>();

        /// <summary>
        /// Constructor
        /// </summary>
        public SWFastReport()
        {

        }

        /// <summary>
        /// Clear report data
        /// </summary>
        public void Clear()
        {
            // The fields are static, so this resets the stored data for every instance of the
            // class, not just this one.
            m_stFileName = "";
            m_ParameterList.Clear();
            m_DataSetList.Clear();
        }

        /// <summary>
        /// Set report template file name
        /// </summary>
        /// <param name="stFileName"></param>
        public void SetFileName(string stFileName)
        {
            // The path is only stored here; PrepareData reads the file later, and an empty name
            // leaves the report without a template.
            m_stFileName = stFileName;
        }

        /// <summary>
        /// Add report parameter
        /// </summary>
        /// <param name="stName"></param>
        /// <param name="_oValue"></param>
        /// <param name="DataType"></param>
        public void AddParameter(string stName, Object _oValue, Type DataType)
        {

            ReportParameter param = new ReportParameter();

            param.m_stName = stName;
            param.m_DataType = DataType;

            // Int32 and Decimal values are converted now so the stored value matches the declared
            // type; any other type keeps the value as given. For example, with Int32 the value
            // "12" becomes 12, 3.7 becomes 4, and "abc" throws and falls back to 0.
            if (DataType == Type.GetType("System.Int32"))
            {
                try
                {
                    _oValue = Convert.ToInt32(_oValue);
                }
                catch
                {
                    _oValue = 0;
                }

            }
            else if (DataType == Type.GetType("System.Decimal"))
            {
                try
                {
                    _oValue = Convert.ToDecimal(_oValue);
                }
                catch
                {
                    _oValue = 0;
                }
            }

            param.m_Value = _oValue;

            // A second parameter with an existing name makes Add throw; the exception is
            // swallowed, so the first parameter and its value stay.
            try
            {
                m_ParameterList.Add(stName, param);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Add dataset for report design
        /// </summary>
        /// <param name="stDataSetName"></param>
        /// <param name="stCols"></param>
        public void AddDataSetForDesign(string stDataSetName, string stCols)
        {

            // stCols holds one column per line as "name;type". For example,
            // "Qty;dt_integer\nTitle" gives an Int32 column Qty and a String column Title.
            if (string.IsNullOrEmpty(stCols))
                return;

            // Both CRLF and LF endings are accepted and blank lines are dropped, so text made only
            // of line breaks yields no lines and the method returns.
            string[] ColList = stCols.Split(new[] { "\r\n", "\n" },StringSplitOptions.RemoveEmptyEntries);

            if (ColList.Count() < 1)
                return;

            string[] ColInfo;
            string stColName;
            string stColType;
            Type FieldType;

            DataTable dt = new DataTable(stDataSetName);
            for (int i = 0; i < ColList.Count(); i++)
            {
                // A line such as ";" splits into nothing because empty entries are removed, and it
                // is skipped.
                ColInfo = ColList[i].Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                if (ColInfo.Count() < 1)
                    continue;

                stColName = ColInfo[0];
                stColType = "DT_STRING";
                // The type is upper-cased, so matching ignores case; only DT_INTEGER and
                // DT_DECIMAL map to a non-string type, and any other text gives String.
                if (ColInfo.Count() > 1)
                    stColType = ColInfo[1].ToUpper();

                //деффолт - строка
                FieldType = Type.GetType("System.String");
                switch (stColType)
                {
                    case "DT_INTEGER":
                        FieldType = Type.GetType("System.Int32");
                        break;
                    case "DT_DECIMAL":
                        FieldType = Type.GetType("System.Decimal");
                        break;
                }

                // A repeated column name makes Add throw; the catch keeps the first column and
                // drops the repeat.
                try
                {
                    dt.Columns.Add(stColName, FieldType);
                }
                catch
                {
                }
            }

            // If a dataset with this name already exists, the new table is discarded and the old
            // one, including its rows, stays.
            try
            {
                m_DataSetList.Add(stDataSetName, dt);
            }
            catch
            {
            }

        }

        /// <summary>
        /// Add dataset for report
        /// </summary>
        /// <param name="stDataSetName"></param>
        /// <param name="stColumns"></param>
        /// <param name="FieldTypes"></param>
        public void AddDataSet(string stDataSetName, string[] stColumns, Type[] FieldTypes)
        {

            Type FieldType;

            // A null or empty column list adds nothing, not even an empty table.
            if(stColumns==null || stColumns.Count()<1)
                return;

            DataTable dt = new DataTable(stDataSetName);

            for (int i = 0; i < stColumns.Count(); i++)
            {
                try
                {
                    try
                    {
                        // FieldTypes is matched to stColumns by index. When FieldTypes is null or
                        // has no entry at that index, the count or the indexing throws and the
                        // catch uses String; an error inside Columns.Add drops only that column.
                        FieldType = (i <= FieldTypes.Count()) ? FieldTypes[i] : Type.GetType("System.String");
                    }
                    catch
                    {
                        FieldType = Type.GetType("System.String");
                    }
                    dt.Columns.Add(stColumns[i], FieldType);
                }
                catch
                {
                }
            }

            try
            {
                m_DataSetList.Add(stDataSetName, dt);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Add row to report dataset
        /// </summary>
        /// <param name="stDataSetName"></param>
        /// <param name="RowValList"></param>
        public void AddDataSetRow(string stDataSetName, Dictionary<string, Object> RowValList)
        {
            // Rows can only be added after AddDataSet or AddDataSetForDesign created the table; an
            // unknown dataset name or an empty dictionary adds nothing.
            if (RowValList == null || RowValList.Count < 1)
                return;

            DataTable dt;
            if (!m_DataSetList.TryGetValue(stDataSetName, out dt))
                return;

            if (dt.Columns.Count < 1)
                return;

            object[] row = new object[dt.Columns.Count];

            string colName;
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                colName = dt.Columns[i].ColumnName;
                // Values are matched to columns by column name. A column with no matching key is
                // left null, and keys that match no column are ignored.
                row[i] = null;
                Object value;
                if (!RowValList.TryGetValue(colName, out value))
                    continue;

                //приведем значение к нужному типу
                if (dt.Columns[i].DataType == Type.GetType("System.Decimal"))
                {
                    try
                    {
                        value = Convert.ToDecimal(value);
                    }
                    catch
                    {
                        value = 0;
                    }
                }
                else if (dt.Columns[i].DataType == Type.GetType("System.Int32"))
                {
                    try
                    {
                        value = Convert.ToInt32(value);
                    }
                    catch
                    {
                        value = 0;
                    }
                }

                row[i] = value;
            }

            // Rows.Add is not inside a try, so a value the DataTable cannot store in its column
            // type throws to the caller.
            dt.Rows.Add(row);
        }

        /// <summary>
        /// Register datasets and parameters for report
        /// </summary>
        private static void PrepareData(FastReport.Report _Report)
        {
            try
            {
                // Parameters are gathered with their types only; their values are set later, after
                // the collection has been registered on the report.
                ParameterCollection collection = new ParameterCollection(null);

                foreach (KeyValuePair<string, ReportParameter> Item in m_ParameterList)
                {
                    try
                    {
                        Parameter p = new Parameter(Item.Key);
                        p.DataType = Item.Value.m_DataType;
                        collection.Add(p);
                    }
                    catch
                    {
                    }

                }

                // A missing or unreadable template is ignored, and the report then holds only the
                // data registered below.
                if (!string.IsNullOrEmpty(m_stFileName))
                {
                    try
                    {
                        _Report.Load(m_stFileName);
                    }
                    catch
                    {
                    }
                }

                // Registration comes after Load, so the items registered here are added to the
                // report as loaded.
                _Report.RegisterData(collection, "");

                foreach (KeyValuePair<string, ReportParameter> Item in m_ParameterList)
                {
                    try
                    {
                        // A value that cannot be set is skipped without affecting the other
                        // parameters.
                        _Report.SetParameterValue(Item.Key, Item.Value.m_Value);
                    }
                    catch
                    {
                    }

                }

                //фаст репорт умеет из DataTable делать  DataSourceBase с именем TableDataSource
                foreach (KeyValuePair<string, DataTable> Item in m_DataSetList)
                {
                    try
                    {
                        string stDataSetName = Item.Key;
                        DataTable dt = Item.Value;
                        // Each table is registered under its dataset name and then enabled; if the
                        // source cannot be registered or found, only that table is skipped.
                        _Report.RegisterData(dt, stDataSetName);
                        _Report.GetDataSource(stDataSetName).Enabled = true;
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Prepare and save report
        /// </summary>
        /// <param name="stFileName"></param>
        public void Save(string stFileName, int iExportFormatType)
        {

            // Without a file name nothing is exported and the stored data is kept.
            if (string.IsNullOrEmpty(stFileName))
                return;

            // The target folder is created first. A bare name such as "report.pdf" has an empty
            // directory part, which CreateDirectory rejects, so the method returns without saving.
            try
            {
                //try to create
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(stFileName));
            }
            catch
            {
                return;
            }

            using (FastReport.Report _Report = new FastReport.Report())
            {

                try
                {
                    PrepareData(_Report);

                    // Export runs only when Prepare reports success; otherwise nothing is written
                    // and the stored data stays.
                    if (_Report.Prepare())
                    {
                        // Codes 1 to 10 pick an export format and replace the extension of
                        // stFileName, so "out\sales.doc" with code 9 becomes "out\sales.jpg". Any
                        // other code saves the prepared report under the name exactly as given.
                        switch (iExportFormatType)
                        {
                            case 1:
                                //PDF
                                stFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(stFileName), System.IO.Path.GetFileNameWithoutExtension(stFileName) + ".pdf");
                                PDFExport PDFReport = new PDFExport();
                                PDFReport.Export(_Report, stFileName);
                                break;
                            case 2:
                                //html
                                stFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(stFileName), System.IO.Path.GetFileNameWithoutExtension(stFileName) + ".html");
                                HTMLExport HtmlReport = new HTMLExport();
                                HtmlReport.Export(_Report, stFileName);
                                break;
                            case 3:
                                //RTF
                                stFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(stFileName), System.IO.Path.GetFileNameWithoutExtension(stFileName) + ".RTF");
                                RTFExport RTFReport = new RTFExport();
                                RTFReport.Export(_Report, stFileName);
                                break;
                            case 4:
                                //XML
                                stFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(stFileName), System.IO.Path.GetFileNameWithoutExtension(stFileName) + ".XML");
                                XMLExport XmlReport = new XMLExport();
                                XmlReport.Export(_Report, stFileName);
                                break;
                            case 5:
                                //Xlsx
                                stFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(stFileName), System.IO.Path.GetFileNameWithoutExtension(stFileName) + ".XLSX");
                                Excel2007Export ExcelReport = new Excel2007Export();
                                ExcelReport.Export(_Report, stFileName);
                                break;
                            case 6:
                                //pptx
                                stFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(stFileName), System.IO.Path.GetFileNameWithoutExtension(stFileName) + ".PPTX");
                                PowerPoint2007Export PowerPointReport = new PowerPoint2007Export();
                                PowerPointReport.Export(_Report, stFileName);
                                break;
                            case 7:
                                //csv
                                stFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(stFileName), System.IO.Path.GetFileNameWithoutExtension(stFileName) + ".CSV");
                                CSVExport CsvReport = new CSVExport();
                                CsvReport.Export(_Report, stFileName);
                                break;
                            case 8:
                                //text
                                stFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(stFileName), System.IO.Path.GetFileNameWithoutExtension(stFileName) + ".txt");
                                TextExport TextReport = new TextExport();
                                TextReport.Export(_Report, stFileName);
                                break;
                            case 9:
                                //jpg
                                stFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(stFileName), System.IO.Path.GetFileNameWithoutExtension(stFileName) + ".jpg");
                                ImageExport JpgReport = new ImageExport();
                                // Codes 9 and 10 use the same ImageExport class; only ImageFormat
                                // differs between them.
                                JpgReport.ImageFormat = ImageExportFormat.Jpeg;
                                JpgReport.Export(_Report, stFileName);
                                break;
                            case 10:
                                //png
                                stFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(stFileName), System.IO.Path.GetFileNameWithoutExtension(stFileName) + ".png");
                                ImageExport PngReport = new ImageExport();
                                PngReport.ImageFormat = ImageExportFormat.Png;
                                PngReport.Export(_Report, stFileName);
                                break;
                            default:
                                _Report.SavePrepared(stFileName);
                                break;
                        }

                        // Data is cleared only after a successful export; after a failed Prepare or an
                        // exception it stays.
                        Clear();
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Make report with data and show preview
        /// </summary>
        public void Show()
        {
            using(FastReport.Report _Report = new FastReport.Report())
            {
                try
                {

                    PrepareData(_Report);

                    _Report.Show();

                    // This line is reached only when Show returns without an exception; otherwise
                    // the stored data stays.
                    Clear();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Opens a saved prepared report file and does not use the stored template, parameters or
        /// tables. For example, stReportName "Sales" with file "C:\out\q.fpx" gives the title
        /// "Sales [q.fpx]".
        /// </summary>
        public void ShowPreparedReport(string stFileName, string stReportName)
        {            
            string stWindowTitle = string.Format("{0} [{1}]", stReportName, System.IO.Path.GetFileName(stFileName));
            
            using (FastReport.Report _Report = new FastReport.Report())
            {
                using (System.Windows.Forms.Form FormForZOrder = new System.Windows.Forms.Form())
                {

                    try
                    {
                        
                        FormForZOrder.Text = stWindowTitle;
                        // This zero-size, borderless form with a taskbar entry and the same title
                        // is shown first, then passed to ShowPrepared as the preview's owner; the
                        // using block disposes of it afterwards.
                        FormForZOrder.Width = FormForZOrder.Height = 0;
                        FormForZOrder.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                        FormForZOrder.ControlBox = false;
                        FormForZOrder.ShowInTaskbar = true;

                        FormForZOrder.Show();
                                           
                        _Report.LoadPrepared(stFileName);
                        // This is a static FastReport setting, so the caption also applies to
                        // previews opened later in the process.
                        Config.PreviewSettings.Text = stWindowTitle;
                        
                        _Report.ShowPrepared(true, FormForZOrder);

                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Prepares the stored data and prints without a dialog. The stored data is not cleared
        /// afterwards, so the same report can be printed again.
        /// </summary>
        public void Print(string stPrinterName = "", int iCopies = 1)
        {

            // The default printer settings are used unless a printer name is given.
            System.Drawing.Printing.PrinterSettings printersettings = new System.Drawing.Printing.PrinterSettings();

            // This static switch turns off FastReport's progress window for this report and every
            // later one in the process.
            FastReport.Utils.Config.ReportSettings.ShowProgress = false;

            using (FastReport.Report _Report = new FastReport.Report())
            {

                try
                {

                    PrepareData(_Report);

                    // When preparation fails nothing is printed.
                    if (!_Report.Prepare())
                        return;

                    // iCopies must fit in a short; the cast does not check the range, so a larger
                    // count does not keep its value.
                    printersettings.Copies = (short)iCopies;

                    if (!string.IsNullOrEmpty(stPrinterName))
                        printersettings.PrinterName = stPrinterName;

                    // The print dialog is suppressed, so the job goes straight to the printer held
                    // in printersettings.
                    _Report.PrintSettings.ShowDialog = false;

                    _Report.PrintPrepared(printersettings);
                }
                catch
                {
                }
            }

        }

        /// <summary>
        /// Make report with data and show in design mode
        /// </summary>
        public void Design()
        {

            // Opens the designer on the loaded template with the stored parameters and tables
            // registered; as with Print, the stored data is not cleared.
            using(FastReport.Report _Report = new FastReport.Report())
            {
                try
                {

                    PrepareData(_Report);

                    _Report.Design();
                }
                catch
                {
                }
            }
        }
    }
}
