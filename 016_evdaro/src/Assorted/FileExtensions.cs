/*
 * Opens Windows Explorer with the given file highlighted, quoting the path so spaces survive.
 */
using System.IO;

namespace evdaro.Assorted
{
    public static class FileExtensions
    {
        public static void OpenExplorerWithFileSelected(this FileInfo fileInfo)
        {
            System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + fileInfo.FullName + "\"");
        }
    }
}
