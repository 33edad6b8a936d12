/*
 * Configures the OptiXmlSockets ports, by default one TCP server on local port 4532 without stream
 * serialization, plus the two switches that decide when lists are pushed.
 */
using evdaro.Communication;
using evdaro.Settings;
using System.ComponentModel;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    [TypeConverter(typeof(ExpandableConverter<OptiXmlSocketSettings>))]
    public class OptiXmlSocketSettings
    {
        /// <summary>
        /// OptiXmlSockets.Init creates one socket per entry, in array order.
        /// </summary>
        public OptiXmlSocketPortSettings[] Ports { get; set; }
        /// <summary>
        /// Off by default, unlike SendStartlistOnHeatChange, which defaults to true.
        /// </summary>
        public bool SendResultlistOnHeatDataChanged { get; set; }
        public bool SendStartlistOnHeatChange { get; set; } = true;

        public OptiXmlSocketSettings()
        {
            Ports = new OptiXmlSocketPortSettings[] {
                OptiXmlSocketPortSettings.CreateDefault()
            };
        }
    }

    [TypeConverter(typeof(ExpandableConverter<OptiXmlSocketPortSettings>))]
    public class OptiXmlSocketPortSettings : CommunicationSettings
    {
        public OptiXmlSocketPortSettings()
        {
        }

        /// <summary>
        /// Called by the settings constructor, so a freshly built settings object has exactly one
        /// port.
        /// </summary>
        internal static OptiXmlSocketPortSettings CreateDefault()
        {
            return new OptiXmlSocketPortSettings
            {
                Layer = CommunicationSettings.enumLayer.TcpServer,
                TcpServerSettings =
                {
                    LocalPort = 4532
                },
                SerializationMode = StreamSerializationModes.None
            };
        }
    }
}
