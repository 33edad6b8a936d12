/*
 * PlainPacket keeps the base rule of acknowledging any reply; ResponsePacket acknowledges only a
 * reply exactly and ordinally equal to ExpectedResponse.
 */
using System;

class PlainPacket : Packet
{
}

class ResponsePacket : Packet
{
    string expectedResponse;

    public string ExpectedResponse
    {
        get { return this.expectedResponse; }
        set { this.expectedResponse = value; }
    }

    internal override bool CanSend()
    {
        if (this.LineReceived == null)
            return false;
        return this.LineReceived.Equals(this.ExpectedResponse);
    }
}
