namespace ExcelWriter
{
    /// <summary>
    /// FormMain takes its Excel member names, control and resource names and formats through
    /// numbered strings whose table is not in the repository. With no table, each lookup gives back
    /// the number it was given.
    /// </summary>
    internal static class App
    {
        internal static string String(string key)
        {
            return key;
        }
    }
}
