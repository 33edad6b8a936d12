namespace QuariRex.Communication
{
    /// <summary>
    /// Lifecycle of a packet, in roughly the order a packet may pass through them.
    /// </summary>
    enum 
        PacketStates
    {
        /// <summary>
        /// Packet is in the queue and will be sent soon, AND IT IS UNKNOWN IF IT WILL BE ACKNOWLEDGED
        /// </summary>
        Queued_Unknown_If_Acknowledged
        ,

        /// <summary>
        /// Packet has been sent, AND IT IS UNKNOWN IF IT WILL BE ACKNOWLEDGED
        /// </summary>
        Sent_Unknown_If_Acknowledged
        ,

        /// <summary>
        /// Packet has been sent, and it will be acknowledged. WAITING FOR RESPONSE
        /// </summary>
        Sent_WaitingForResponse
        ,

        /// <summary>
        /// Response has been received and is acknowledged
        /// </summary>
        ResponseReceived_Acknowledged
        ,

        /// <summary>
        /// Response has been received but it is NOT acknowledged
        /// </summary>
        ResponseReceived_NotAcknowledged
        ,

        /// <summary>
        /// The timeout has passed after this packet was sent and no response was received
        /// </summary>
        TimeoutEncounered
    }

}
