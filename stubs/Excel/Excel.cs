// Stand-in for Microsoft.Office.Interop.Excel: the members that DalveRia calls. It keeps the cells of
// its sheets, widens a column to its longest text on AutoFit, and prints each sheet's rows when the
// application is made visible.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        bool visible;
        public Workbooks Workbooks { get; } = new Workbooks();
        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                if (value) foreach (Workbook book in Workbooks.Books) foreach (Worksheet sheet in book.Sheets.List) sheet.Print();
            }
        }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> Books = new List<Workbook>();
        /// <summary>
        /// Template is ignored, so each workbook starts with one empty sheet, whereas Excel builds
        /// the new workbook from the template it names.
        /// </summary>
        public Workbook Add(object Template)
        {
            var book = new Workbook();
            Books.Add(book);
            return book;
        }
    }

    public class Workbook
    {
        public Sheets Sheets { get; } = new Sheets();
    }

    public class Sheets
    {
        internal readonly List<Worksheet> List = new List<Worksheet> { new Worksheet() };
        /// <summary>
        /// Only a number counted from 1 works here; a sheet name throws InvalidCastException,
        /// whereas Excel also finds a sheet by its name.
        /// </summary>
        public dynamic this[object Index] => List[(int)Index - 1];
    }

    public class Worksheet
    {
        internal readonly Dictionary<(int row, int column), object> Values = new Dictionary<(int, int), object>();
        internal readonly Dictionary<int, int> Widths = new Dictionary<int, int>();
        public Worksheet() { Cells = Range = new Range(this, 0, 0); }
        public Range Cells { get; }
        public Range Range { get; }

        internal void Print()
        {
            if (Values.Count == 0) return;
            for (int row = 1; row <= Values.Keys.Max(k => k.row); row++)
                Console.WriteLine(string.Join(" | ", Enumerable.Range(1, Values.Keys.Max(k => k.column)).Select(column =>
                    (Values.TryGetValue((row, column), out object value) ? value + "" : "").PadRight(Widths.TryGetValue(column, out int width) ? width : 0))));
        }
    }

    public class Interior
    {
        /// <summary>
        /// Only stored; Print ignores it, whereas Excel fills the cells with this colour.
        /// </summary>
        public object Color { get; set; }
    }

    // A cell (row and column), or a whole column (row 0).
    public class Range
    {
        readonly Worksheet sheet;
        readonly int row, column;
        internal Range(Worksheet sheet, int row, int column) { this.sheet = sheet; this.row = row; this.column = column; }
        public Interior Interior { get; } = new Interior();
        public Range EntireColumn => new Range(sheet, 0, column);

        // [row, column] by numbers, or [cell1, cell2] by names such as "A" (a column) or "B3".
        public dynamic this[object RowIndex, object ColumnIndex]
        {
            get
            {
                if (!(RowIndex is string name)) return new Range(sheet, Convert.ToInt32(RowIndex), Convert.ToInt32(ColumnIndex));
                string letters = new string(name.TakeWhile(char.IsLetter).ToArray()).ToUpperInvariant();
                int digits = name.Length > letters.Length ? int.Parse(name.Substring(letters.Length)) : 0;
                return new Range(sheet, digits, letters.Aggregate(0, (n, c) => n * 26 + c - 'A' + 1));
            }
            set { sheet.Values[(Convert.ToInt32(RowIndex), Convert.ToInt32(ColumnIndex))] = value; }
        }

        public object AutoFit()
        {
            sheet.Widths[column] = sheet.Values.Where(v => v.Key.column == column).Select(v => (v.Value + "").Length).DefaultIfEmpty(0).Max();
            return true;
        }
    }
}
