namespace evdaro.Communication.Timing
{
}
