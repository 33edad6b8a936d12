namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
    /// <summary>
    /// A competitor's state; OptiCompetitorResults.State maps the exchanged index 0-16 to DNS-FR5.
    /// </summary>
    public enum States
    {
        OK,
        DNS,
        DNF,
        DSQ,
        CAN,
        SUR,
        DQR,
        DQB,
        DQA,
        PAF,
        GAF,
        FAL,
        DRL,
        FR1,
        FR2,
        FR3,
        FR4,
        FR5
    }

    public enum WindUnits
    {
        MetersPerSecond,
        MilesPerHour,
        FeetsPerSecond
    }

    /// <summary>
    /// How long the wind is measured after the start.
    /// </summary>
    public enum WindMeasurements
    {
        Measurement_AccordingToParameters,
        Measurement_5Seconds,
        Measurement_10Seconds,
        Measurement_13Seconds,
        Measurement_10SecondsWith10SecondsDelay
    }

    /// <summary>
    /// User: the distance is the text in DistanceUser.
    /// </summary>
    public enum DistanceTypes
    {
        Meters,
        User
    }

    /// <summary>
    /// What caused a start, intermediate or finish time.
    /// </summary>
    public enum ImpulseReasons
    {
        Automatic,
        Manual
    }

    public enum FinishModes
    {
        Automatic,
        Manual
    }
}
