/*
 * Owns the shared array of ports and the mappings built over it. Ports are created first, one per
 * port setting and in the same order, because each mapping resolves its port indices against that
 * array. Connect and Disconnect then open or close every port.
 */
using evdaro.Communication;
using System.ComponentModel;

namespace evdaro.PortRedirector.Mapping
{
    public class MappingManager
    {
        public Communication.Communication[] Ports { get; set; }
        public Mapping[] Mappings { get; set; }

        /// <param name="synchronizationObject">Where the ports raise their events (the window's dispatcher)</param>
        public MappingManager(CommunicationSettings[] portSettings, MappingSettings[] mappingSettings, ISynchronizeInvoke synchronizationObject)
        {
            // Position i in this array is the index that the port index lists in MappingSettings
            // refer to.
            this.Ports = new Communication.Communication[portSettings.Length];
            for (int index = 0; index < portSettings.Length; index++)
                this.Ports[index] = new Communication.Communication(synchronizationObject, portSettings[index]);

            this.Mappings = new Mapping[mappingSettings.Length];
            for (int index = 0; index < mappingSettings.Length; index++)
                this.Mappings[index] = new Mapping(mappingSettings[index], this.Ports);
        }

        public void Connect()
        {
            foreach (Communication.Communication port in Ports)
                port.Connect();
        }

        public void Disconnect()
        {
            foreach (Communication.Communication port in Ports)
                port.Disconnect();
        }
    }
}
