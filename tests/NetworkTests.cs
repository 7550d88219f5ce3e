/*
 * Writes a Construct request as a client message, then reads the bytes back and checks that its
 * message type, request kind and data survive the round trip.
 */
using UnityEngine.Networking;
using Xunit;

public class NetworkTests
{
    [Fact]
    public void RequestWrittenByNetworkLowApiReadsBack()
    {
        NetworkWriter writer = new NetworkWriter();
        writer.StartMessage(NetworkLowAPI.CampingMsgType.FromClient);
        new NetworkLowAPI.Request(NetworkLowAPI.Request.TypeOfRequest.Construct, "house@1@2").Serialize(writer);
        writer.FinishMessage();

        NetworkReader reader = new NetworkReader(writer.ToArray());
        // Skips the length field that StartMessage reserves and FinishMessage fills in, so the
        // next short is the message type.
        reader.ReadInt16();
        Assert.Equal(NetworkLowAPI.CampingMsgType.FromClient, reader.ReadInt16());
        NetworkLowAPI.Request read = new NetworkLowAPI.Request();
        read.Deserialize(reader);
        Assert.Equal(NetworkLowAPI.Request.TypeOfRequest.Construct, read.Id);
        Assert.Equal("house@1@2", read.Data);
    }
}
