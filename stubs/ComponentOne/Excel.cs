// Stand-in for ComponentOne C1Excel (C1.C1Excel and C1.WPF.Excel): a workbook of sheets of cells.
// Reading hands on to ExcelDataReader (xls and xlsx), saving to EPPlus (xlsx).
using System.Collections.Generic;
using System.IO;
using ExcelDataReader;
using OfficeOpenXml;

namespace C1.C1Excel
{
    public class XLCell
    {
        public object Value { get; set; }
    }

    public class XLCount
    {
        public int Count { get; internal set; }
    }

    public class XLSheetBase
    {
        readonly Dictionary<(int, int), XLCell> cells = new Dictionary<(int, int), XLCell>();
        public string Name { get; set; }
        public XLCount Rows { get; } = new XLCount();
        public XLCount Columns { get; } = new XLCount();

        // Like the original, reaching a cell makes the sheet large enough to hold it.
        public XLCell this[int row, int column]
        {
            get
            {
                if (row >= Rows.Count) Rows.Count = row + 1;
                if (column >= Columns.Count) Columns.Count = column + 1;
                if (!cells.TryGetValue((row, column), out var cell)) cells[(row, column)] = cell = new XLCell();
                return cell;
            }
        }

        internal IEnumerable<KeyValuePair<(int, int), XLCell>> Cells => cells;
    }

    public class XLBookBase<TSheet> where TSheet : XLSheetBase, new()
    {
        public List<TSheet> Sheets { get; } = new List<TSheet> { new TSheet { Name = "Sheet1" } };

        public void Load(string fileName)
        {
            Sheets.Clear();
            using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    var sheet = new TSheet { Name = reader.Name };
                    for (int r = 0; reader.Read(); r++)
                        for (int c = 0; c < reader.FieldCount; c++)
                            sheet[r, c].Value = reader.GetValue(c);
                    Sheets.Add(sheet);
                } while (reader.NextResult());
            }
        }

        public void Save(string fileName)
        {
            using (var package = new ExcelPackage())
            {
                foreach (var sheet in Sheets)
                {
                    var ws = package.Workbook.Worksheets.Add(sheet.Name ?? "Sheet" + (package.Workbook.Worksheets.Count + 1));
                    foreach (var cell in sheet.Cells)
                        if (cell.Value.Value != null) ws.Cells[cell.Key.Item1 + 1, cell.Key.Item2 + 1].Value = cell.Value.Value;
                }
                package.SaveAs(new FileInfo(fileName));
            }
        }
    }

    public class XLSheet : XLSheetBase { }
    public class C1XLBook : XLBookBase<XLSheet> { }
}

namespace C1.WPF.Excel
{
    public class XLSheet : C1.C1Excel.XLSheetBase { }
    public class C1XLBook : C1.C1Excel.XLBookBase<XLSheet> { }
}
