/// <summary>
/// Content of a worksheet cell with its number format, formula and row.
/// </summary>
internal class ExcelCell
{
    /// <summary>
    /// The cell value kept apart from its number format, so a time can be written back with the
    /// same display format.
    /// </summary>
    private object value;
    private string numberFormat;
    private string formula;
    /// <summary>
    /// The worksheet row this content came from or is written to.
    /// </summary>
    private int row;

    internal object Value
    {
        get { return value; }
        set { this.value = value; }
    }

    internal string NumberFormat
    {
        get { return numberFormat; }
        set { numberFormat = value; }
    }

    internal string Formula
    {
        get { return formula; }
        set { formula = value; }
    }

    internal int Row
    {
        get { return row; }
        set { row = value; }
    }
}
