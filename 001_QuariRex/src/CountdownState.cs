/*
 * Holds one countdown snapshot: the remaining time, the horn and signal state, the bib and the
 * relay flag. The copy constructor lets Tick derive each new state from the previous one without
 * changing it.
 */
using System.Windows.Threading;
using evdaro.Communication;
using evdaro.Competition;

internal class CountdownState
{
    # region fields

    #endregion fields

    #region constructors
    #endregion constructors

    #region properties
    public Time Countdown { get; set; }
    public THorn Horn { get; set; }
    public PStartState Signal { get; set; }
    public int Bib { get; set; }
    public bool Relais { get; set; }
    #endregion properties

    #region member functions
    public CountdownState() { }
    /// <summary>
    /// A null source leaves every property at its default: no countdown, bib 0 and relay off.
    /// </summary>
    public CountdownState(CountdownState Countdown)
    {
        if (Countdown != null)
        {
            this.Countdown = Countdown.Countdown;
            Signal = Countdown.Signal;
            Bib = Countdown.Bib;
            Horn = Countdown.Horn;
            Relais = Countdown.Relais;
        }
    }
    #endregion member functions
}
