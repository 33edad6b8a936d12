/*
 * Holds one start-list row for the grid: one-based position, bib and time offset. Only setting
 * Time raises a change notification, with an empty name, which WPF bindings treat as every
 * property changed, so the whole row refreshes.
 */
using evdaro.Wpf;

namespace QuariRex
{
    public class Starttime : NotifyPropertyChanged
    {
       
        private int _startPos;
        private int _bib;
        private evdaro.Competition.Time _time;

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

        public evdaro.Competition.Time Time
        {
            get { return _time; }
            set
            {
                _time = value;
                OnPropertyChanged("");
            }
        }
       
        
    }
  
}
