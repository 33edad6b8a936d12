using System.Windows.Forms;

/// <summary>
/// Entry of a list holding a value, its text, its index and the list view item showing it.
/// </summary>
internal class ListEntry
{
    /// <summary>
    /// This holds the value itself, while Text is what the list shows, so the display text can
    /// differ from the stored value.
    /// </summary>
    private object value;
    private string text;
    private int index;
    /// <summary>
    /// The list view item showing this entry, kept so the entry and its displayed row can be found
    /// from each other.
    /// </summary>
    private ListViewItem item;

    internal object Value
    {
        get { return value; }
        set { this.value = value; }
    }

    internal string Text
    {
        get { return text; }
        set { text = value; }
    }

    internal int Index
    {
        get { return index; }
        set { index = value; }
    }

    internal ListViewItem Item
    {
        get { return item; }
        set { item = value; }
    }
}
