// Stand-in for the tool's communication layer, device layer, network layout and utility
// libraries, which are not in this repository, and for the device itself: MemoryCommunicationManager
// keeps one byte array per node in the process, stores what is written and returns it.
using System;
using System.Collections.Generic;
using NetworkLayout;

namespace CommLayer {
    public static class CommLayerInterface {
        public enum ReadWriteStatus { READ, WRITE }
    }

    public interface ICommunicationManager {
        byte[] ReadMemory(NetworkNode node, int address, int length);
        void WriteMemory(NetworkNode node, int address, byte[] data);
    }

    public class MemoryCommunicationManager : ICommunicationManager {
        private const int MEMORY_SIZE = 256;
        private readonly Dictionary<string, byte[]> memories = new Dictionary<string, byte[]>();

        public byte[] ReadMemory(NetworkNode node, int address, int length) {
            byte[] data = new byte[length];
            Array.Copy(Memory(node), address, data, 0, length);
            return data;
        }

        public void WriteMemory(NetworkNode node, int address, byte[] data) {
            Array.Copy(data, 0, Memory(node), address, data.Length);
        }

        private byte[] Memory(NetworkNode node) {
            if (!memories.ContainsKey(node.Name)) {
                memories.Add(node.Name, new byte[MEMORY_SIZE]);
            }
            return memories[node.Name];
        }
    }
}

namespace NetworkLayout {
    public class NetworkNode {
        public string Name { get; set; }
    }
}

namespace DeviceLayerInterface {
    public interface IDeviceProperties { }
}

namespace Utility {
    public class PrivilegesData { }
}
