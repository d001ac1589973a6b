using CommLayer;
using FeatureGenerics;
using NetworkLayout;

/// <summary>
/// Reads and writes the four-byte group values message, red, purple, green, yellow, in the node's
/// memory.
/// </summary>
internal class Lcu2070MemoryHandler : Lcu2070Script {
    // The group values lie at the start of the node's memory.
    private const int GROUP_VALUES_ADDRESS = 0x00;
    private const int GROUP_VALUES_LENGTH = 4;

    public Lcu2070MemoryHandler(ICommunicationManager commManager)
        : base(commManager) {
    }

    protected override void ReadGroupValues(NetworkNode node) {
        byte[] data = base.CommManager.ReadMemory(node, GROUP_VALUES_ADDRESS, GROUP_VALUES_LENGTH);
        base.FeatureData[FeatureSet.Lcu2070.RedGroupSettings].Rows.Add(data[0]);
        base.FeatureData[FeatureSet.Lcu2070.PurpleGroupSettings].Rows.Add(data[1]);
        base.FeatureData[FeatureSet.Lcu2070.GreenGroupSettings].Rows.Add(data[2]);
        base.FeatureData[FeatureSet.Lcu2070.YellowGroupSettings].Rows.Add(data[3]);
    }

    protected override void WriteGroupValues(byte[] data, NetworkNode node) {
        base.CommManager.WriteMemory(node, GROUP_VALUES_ADDRESS, data);
    }
}
