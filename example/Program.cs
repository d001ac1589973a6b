// Stands in for the configuration tool that loads the plug-in: joins the plug-in to the in-memory
// stand-in device and runs one job from the command line.
using System;
using System.Data;
using System.Linq;
using CommLayer;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Scripts;
using FeatureLcu2070;
using NetworkLayout;

// Builds the plug-in's model, data handler and main script around one in-memory node, then runs
// the job named by the first argument. "read" seeds the node's memory with four bytes and reads
// them into the handler's temp model, and "write" puts four bytes into the model and writes them
// to the node. "save" puts each feature item table into one DataSet and writes it as XML, and
// "load" reads such a file back into a FeatureData and applies it to the handler.
FeatureLcu2070.FeatureLcu2070 plugin = new FeatureLcu2070.FeatureLcu2070();
MemoryCommunicationManager commManager = new MemoryCommunicationManager();
NetworkNode node = new NetworkNode { Name = "LCU2070" };
Lcu2070ViewModelData model = (Lcu2070ViewModelData)plugin.GetViewModel(1);
FeatureDataHandlerBase handler = plugin.GetDataHandler(model);
IFileDataHandler fileHandler = (IFileDataHandler)handler;
// The script must be set before any read or write, because ExecuteReadWriteFunction runs
// Script.RunQueue; the setter also subscribes the handler to the script's FeatureDataReceived
// event.
handler.Script = plugin.GetScript(FeatureScriptNames.Main, commManager);
// Reads and writes go to the same node, and memory is kept per node name, so "write" can print
// back what it stored.
handler.ReadNode = node;
handler.WriteNode = node;
handler.ErrorMessage += message => Console.WriteLine("error: " + message);

// With no arguments the switch falls to the usage text and exits with code 2.
switch (args.Length > 0 ? args[0] : "") {
    case "read":
        // For "read 1 2 3 4", Values(1) gives {1, 2, 3, 4}, which is written at address 0 before
        // the handler reads it.
        commManager.WriteMemory(node, 0x00, Values(1));
        handler.ReadConfiguration();
        Print((Lcu2070ViewModelData)handler.TempModel);
        return 0;
    case "write":
        SetValues(1);
        handler.WriteConfiguration();
        Console.WriteLine(string.Join(" ", commManager.ReadMemory(node, 0x00, 4)));
        return 0;
    case "save":
        SetValues(2);
        DataSet saved = new DataSet(plugin.FeatureId);
        foreach (FeatureItemData item in fileHandler.GetFeatureData(true).ItemData.Values) {
            saved.Tables.Add(item.FeatureData);
        }
        // WriteSchema puts the column types into the file, so ReadXml can rebuild typed tables on
        // load.
        saved.WriteXml(args[1], XmlWriteMode.WriteSchema);
        return 0;
    case "load":
        DataSet loaded = new DataSet();
        loaded.ReadXml(args[1]);
        FeatureData data = new FeatureData(plugin.FeatureId, model.FeatureIdExtension, model.FeatureVersion);
        foreach (DataTable table in loaded.Tables) {
            // Each table's name serves as both the item key and ItemName.
            data.ItemData.Add(table.TableName, new FeatureItemData { ItemName = table.TableName, FeatureData = table });
        }
        // A null result means the data was rejected, so the program exits with code 1.
        Lcu2070ViewModelData loadedModel = (Lcu2070ViewModelData)fileHandler.SetFeatureData(data, true, true);
        if (loadedModel == null) {
            return 1;
        }
        Print(loadedModel);
        return 0;
    default:
        Console.WriteLine("usage: read R P G Y | write R P G Y | save FILE R P G Y | load FILE");
        return 2;
}

byte[] Values(int first) {
    // For "save out.xml 1 2 3 4", Values(2) skips two arguments and gives {1, 2, 3, 4}. byte.Parse
    // throws on text that is not a number from 0 to 255.
    return args.Skip(first).Take(4).Select(byte.Parse).ToArray();
}

void SetValues(int first) {
    byte[] values = Values(first);
    model.RedGroupSettings.Value = values[0];
    model.PurpleGroupSettings.Value = values[1];
    model.GreenGroupSettings.Value = values[2];
    model.YellowGroupSettings.Value = values[3];
}

// As a static local function, Print cannot capture model, so the model to show is passed in.
static void Print(Lcu2070ViewModelData values) {
    Console.WriteLine($"red {values.RedGroupSettings.Value}, purple {values.PurpleGroupSettings.Value}, green {values.GreenGroupSettings.Value}, yellow {values.YellowGroupSettings.Value}");
}
