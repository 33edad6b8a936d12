namespace evdaro.AdditionalTimingLibrary
{
    /// <summary>
    /// The ID camera's hot folder beside its TCP link. The library only creates it, so it holds no
    /// more than the library it belongs to.
    /// </summary>
    internal class IdCamHotfolder
    {
        private readonly AdditionalTiming m_AdditionalTiming;

        public IdCamHotfolder(AdditionalTiming additionalTiming)
        {
            m_AdditionalTiming = additionalTiming;
        }
    }
}
