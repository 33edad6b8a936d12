/*
 * Fans each timing event for a heat out to every output port built from the configured port
 * settings. The constructor hands the settings list to the base class, which builds the ports. It
 * then gives each port the exchange so ports can read shared state. Every Send method simply
 * repeats one port call over all ports in list order.
 */
using evdaro.Assorted;
using evdaro.Communication;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class AlgeVersatileExchangeOutput: MultipleCommunication<AlgeVersatileExchangeOutputPort, AlgeVersatileExchangeOutputPortSettings>
	{
		// Fields
		internal readonly OptiExchange _optiExchange;

		/// <summary>
		/// One port for each configured port setting, each told the exchange it sends for.
		/// </summary>
		public AlgeVersatileExchangeOutput(OptiExchange optiExchange)
			: base(optiExchange.Settings.AlgeVersatileExchangeProtocolOutput.Ports)
		{
			_optiExchange = optiExchange;
			// Ports are created by the base constructor, so they can only be initialized here,
			// after it has run.
			Ports.ForEach(port => port.Initialize(optiExchange));
		}

		public void Reconnect()
		{
			Ports.ForEach(port => port.Reconnect());
		}

		// Methods
		public void SendFalseStart(Exchange.HeatStart falseStart)
		{
			Ports.ForEach(port => port.SendHeatStart(falseStart));
		}

		public void SendStart(Exchange.HeatStart start)
		{
			Ports.ForEach(port => port.SendHeatStart(start));
		}

		internal void SendIntermediate(Exchange.HeatIntermediate intermediate)
		{
			Ports.ForEach(port => port.SendHeatIntermediate(intermediate));
		}

		public void SendFinish(Exchange.HeatFinish finish)
		{
			Ports.ForEach(port => port.SendHeatFinish(finish));
		}

		public void SendWind(Exchange.HeatWind wind)
		{
			Ports.ForEach(port => port.SendHeatWind(wind));
		}

		public void SendResults(Exchange.OptiHeat heat)
		{
			Ports.ForEach(port => port.SendHeatData(heat));
		}

		/// <summary>
		/// This overload sends one competitor's results, while the OptiHeat overload sends the
		/// whole heat's data.
		/// </summary>
		public void SendResults(Exchange.OptiCompetitorResults competitor)
		{
			Ports.ForEach(port => port.SendResults(competitor));
		}
	}
}
