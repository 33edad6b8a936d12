using System;

namespace evdaro.AdditionalTimingLibrary
{
    /// <summary>
    /// The host's licences, as bits of a dongle's or a camera's key.
    /// </summary>
    [Flags]
    public enum OptiKeys
    {
        None = 0,
        HiRes = 1
    }

    /// <summary>
    /// The host program that loads the library.
    /// </summary>
    public enum OptiCVersions
    {
        OptiC2,
        OptiC3
    }

    public static class Constants
    {
        /// <summary>
        /// The report version asked of a RaceResult system when the settings name none.
        /// </summary>
        public const string DEFAULT_RESULT_VERSION = "20070121";
    }
}
