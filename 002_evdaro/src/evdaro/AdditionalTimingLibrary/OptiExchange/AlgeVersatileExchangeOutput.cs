using evdaro.Assorted;
using evdaro.Communication;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Fans each timing event out to every configured output port in list order.
    /// </summary>
    public class AlgeVersatileExchangeOutput: MultipleCommunication<AlgeVersatileExchangeOutputPort, AlgeVersatileExchangeOutputPortSettings>
	{
		// Fields
		internal readonly OptiExchange _optiExchange;

		// Methods
		public void SendFalseStart(Exchange.HeatStart falseStart)
		{
			// This uses List.ForEach, so an exception from one port stops the ports after it from
			// receiving the event.
			Ports.ForEach(port => port.SendFalseStart(falseStart));
		}

		public void SendStart(Exchange.HeatStart start)
		{
			Ports.ForEach(port => port.SendStart(start));
		}

		internal void SendIntermediate(Exchange.HeatIntermediate intermediate)
		{
			Ports.ForEach(port => port.SendIntermediate(intermediate));
		}

		public void SendFinish(Exchange.HeatFinish finish)
		{
			Ports.ForEach(port => port.SendFinish(finish));
		}

		public void SendWind(Exchange.HeatWind wind)
		{
			Ports.ForEach(port => port.SendWind(wind));
		}

		public void SendResults(Exchange.OptiHeat heat)
		{
			Ports.ForEach(port => port.SendResults(heat));
		}

		public void SendResults(Exchange.OptiCompetitorResults competitor)
		{
			Ports.ForEach(port => port.SendResults(competitor));
		}
	}
}
