/*
 * Start list entry: a BaseEntry with its start position kept as text.
 */
namespace ScreensClient
{
    public class StartlistEntry : BaseEntry
    {
        private string _Pos;
        public string Pos
        {
            get { return _Pos; }
            set { _Pos = value; }
        }
    }
}
