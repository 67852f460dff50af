// Stand-in for the FastReport .NET library (not served by any registry here): a plain engine with
// the members that SWFastReport calls. The template is a text file whose [Name] marks take the
// parameters' values; the registered tables follow it.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FastReport.Data;
using FastReport.Utils;

namespace FastReport
{
    public class Report : IDisposable
    {
        private const int LinesPerPage = 50;

        private string[] template;

        private readonly ParameterCollection parameters = new ParameterCollection(null);

        private readonly List<TableDataSource> dataSources = new List<TableDataSource>();

        /// <summary>
        /// Prepared report: pages of lines, each line a list of cells
        /// </summary>
        internal readonly List<List<string[]>> PreparedPages = new List<List<string[]>>();

        public PrintSettings PrintSettings { get; } = new PrintSettings();

        /// <summary>
        /// Reads the template as plain text lines, whereas FastReport loads an .frx XML report
        /// file.
        /// </summary>
        public void Load(string fileName)
        {
            template = File.ReadAllLines(fileName);
        }

        public void RegisterData(ParameterCollection collection, string name)
        {
            parameters.AddRange(collection);
        }

        public void RegisterData(DataTable table, string name)
        {
            dataSources.Add(new TableDataSource { Name = name, Table = table });
        }

        public TableDataSource GetDataSource(string name)
        {
            return dataSources.Find(source => source.Name == name);
        }

        public void SetParameterValue(string name, object value)
        {
            Parameter parameter = parameters.Find(p => p.Name == name);
            if (parameter != null)
                parameter.Value = value;
        }

        public bool Prepare()
        {
            List<string[]> lines = new List<string[]>();
            if (template != null)
                lines.AddRange(template.Select(line => new[] { parameters.Aggregate(line, (text, p) => text.Replace("[" + p.Name + "]", Convert.ToString(p.Value))) }));
            else
                lines.AddRange(parameters.Select(p => new[] { p.Name + ": " + p.Value }));
            foreach (TableDataSource source in dataSources.Where(source => source.Enabled))
            {
                lines.Add(new[] { source.Name });
                lines.Add(source.Table.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToArray());
                lines.AddRange(source.Table.Rows.Cast<DataRow>().Select(row => row.ItemArray.Select(Convert.ToString).ToArray()));
            }
            PreparedPages.Clear();
            for (int i = 0; i < lines.Count; i += LinesPerPage)
                PreparedPages.Add(lines.GetRange(i, Math.Min(LinesPerPage, lines.Count - i)));
            return lines.Count > 0;
        }

        /// <summary>
        /// The prepared pages as text: cells split by tabs, each page ended by a form feed line
        /// </summary>
        internal string ToText()
        {
            return string.Join(Environment.NewLine, PreparedPages.SelectMany(page => page.Select(line => string.Join("\t", line)).Concat(new[] { "\f" })));
        }

        public void SavePrepared(string fileName)
        {
            File.WriteAllText(fileName, ToText());
        }

        /// <summary>
        /// Reads the tab and form-feed text that SavePrepared writes, not FastReport's .fpx
        /// prepared-report format. Lines after the last form-feed line never reach a page.
        /// </summary>
        public void LoadPrepared(string fileName)
        {
            PreparedPages.Clear();
            List<string[]> page = new List<string[]>();
            foreach (string line in File.ReadAllLines(fileName))
            {
                if (line != "\f")
                    page.Add(line.Split('\t'));
                else
                {
                    PreparedPages.Add(page);
                    page = new List<string[]>();
                }
            }
        }

        /// <summary>
        /// Draws an A4 page in hundredths of an inch, from top
        /// </summary>
        internal void DrawPage(Graphics graphics, List<string[]> page, float top)
        {
            using (Font font = new Font("Arial", 14f, GraphicsUnit.World))
            {
                for (int i = 0; i < page.Count; i++)
                    for (int cell = 0; cell < page[i].Length; cell++)
                        graphics.DrawString(page[i][cell], font, Brushes.Black, 50f + cell * 727f / page[i].Length, top + 50f + i * 20f);
            }
        }

        /// <summary>
        /// The pages drawn one below the other at 200 dpi
        /// </summary>
        internal Bitmap DrawPages(int firstPage, int pageCount)
        {
            Bitmap image = new Bitmap(1654, 2338 * pageCount);
            image.SetResolution(200f, 200f);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.White);
                graphics.ScaleTransform(2f, 2f);
                for (int i = 0; i < pageCount; i++)
                    DrawPage(graphics, PreparedPages[firstPage + i], 1169f * i);
            }
            return image;
        }

        /// <summary>
        /// Prepares the report and shows its preview
        /// </summary>
        public void Show()
        {
            Prepare();
            ShowPrepared(true, null);
        }

        /// <summary>
        /// Shows the prepared text in a read-only text box in place of FastReport's preview window.
        /// </summary>
        public void ShowPrepared(bool modal, Form owner)
        {
            Form preview = new Form();
            preview.Text = Config.PreviewSettings.Text;
            preview.Size = new Size(800, 600);
            preview.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = ToText() });
            if (modal)
            {
                using (preview)
                    preview.ShowDialog(owner);
            }
            else
            {
                preview.Owner = owner;
                preview.Show();
            }
        }

        public void PrintPrepared(PrinterSettings printerSettings)
        {
            using (PrintDocument document = new PrintDocument())
            {
                int page = 0;
                document.PrinterSettings = printerSettings;
                document.PrintPage += (sender, e) =>
                {
                    DrawPage(e.Graphics, PreparedPages[page++], 0f);
                    e.HasMorePages = page < PreparedPages.Count;
                };
                document.Print();
            }
        }

        /// <summary>
        /// Shows the template, the enabled tables with their columns and the parameters
        /// </summary>
        public void Design()
        {
            // A tree of enabled tables and parameters beside the template text stands in for
            // FastReport's report designer. Edits made in the text box are not kept.
            using (Form designer = new Form())
            {
                TreeView tree = new TreeView { Dock = DockStyle.Left, Width = 300 };
                tree.Nodes.Add(new TreeNode("Data", dataSources.Where(source => source.Enabled).Select(source => new TreeNode(source.Name,
                    source.Table.Columns.Cast<DataColumn>().Select(column => new TreeNode(column.ColumnName + ": " + column.DataType)).ToArray())).ToArray()));
                tree.Nodes.Add(new TreeNode("Parameters", parameters.Select(p => new TreeNode(p.Name + ": " + p.DataType)).ToArray()));
                tree.ExpandAll();
                designer.Text = "Designer";
                designer.Size = new Size(800, 600);
                designer.Controls.Add(new TextBox { Multiline = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = template == null ? "" : string.Join(Environment.NewLine, template) });
                designer.Controls.Add(tree);
                designer.ShowDialog();
            }
        }

        /// <summary>
        /// Does nothing in this stub, whereas FastReport's Report releases its objects when
        /// disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class PrintSettings
    {
        public bool ShowDialog { get; set; } = true;
    }

    public class PreviewSettings
    {
        public string Text { get; set; } = "Preview";
    }

    public class ReportSettings
    {
        public bool ShowProgress { get; set; } = true;
    }
}

namespace FastReport.Utils
{
    public static class Config
    {
        public static PreviewSettings PreviewSettings { get; } = new PreviewSettings();

        public static ReportSettings ReportSettings { get; } = new ReportSettings();
    }
}

namespace FastReport.Data
{
    public class Parameter
    {
        public Parameter(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public Type DataType { get; set; }

        public object Value { get; set; }
    }

    public class ParameterCollection : List<Parameter>
    {
        public ParameterCollection(object owner)
        {
        }
    }

    public class TableDataSource
    {
        public string Name { get; set; }

        public DataTable Table { get; set; }

        public bool Enabled { get; set; }
    }
}
