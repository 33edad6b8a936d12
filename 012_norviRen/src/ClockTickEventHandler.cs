/*
 * Delegate for clock ticks that carry the displayed time.
 */
using System;

namespace norviRen
{
    public delegate void ClockTickEventHandler(object sender,DateTime time);   
}
