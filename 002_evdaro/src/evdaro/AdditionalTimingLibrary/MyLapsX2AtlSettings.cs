/*
 * Adds nothing to its base. It makes the X2 settings serializable and expandable in property
 * grids.
 */
using System;
using System.ComponentModel;

namespace evdaro.AdditionalTimingLibrary
{
    [Serializable]
    [TypeConverter(typeof(global::evdaro.Settings.ExpandableConverter<MyLapsX2AtlSettings>))]

    public class MyLapsX2AtlSettings : global::evdaro.Communication.Timing.MyLaps.MyLapsX2Settings
    {

    }
}
