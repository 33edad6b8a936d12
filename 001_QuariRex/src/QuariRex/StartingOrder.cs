/*
 * Holds one starting-order row: a bib number and its one-based position, both filled when bibs are
 * loaded from Excel.
 */
namespace QuariRex
{
    public class StartingOrder
    {

        private int _startPos;
        private int _bib;

        public int StartPos
        {
            get { return _startPos; }
            set
            {
                _startPos = value;
            }
        }

        public int Bib
        {
            get { return _bib; }
            set
            {
                _bib = value;
            }
        }
    }



}
