/*
 * Connects a four-value group setting feature to a feature framework and moves those four byte
 * values between the view model, saved file data and the device. The plugin class hands out a
 * script, a view model and a data handler. The handler turns the model into single-row byte tables
 * for saving and reads them back into a cloned model. It queues device reads and writes through
 * the script under the GroupValues name; when data under that name arrives, each table's first row
 * is copied into TempModel. Validation resets any value that is not a key of the defaults
 * dictionary to 0x00.
 */
using System;
using System.Collections.Generic;
using System.Data;
using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using FeatureGenerics.Managers;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using CommLayer;
using DeviceLayerInterface;
using NetworkLayout;
using Utility;
using FeatureLcu2070;
namespace FeatureLcu2070 {
    public class FeatureLcu2070 : IFeaturePlugin {
        public string FeatureId { get { return FeatureSet.Lcu2070.FeatureId; } }
        public FeatureScript GetScript(string scriptId, ICommunicationManager commManager, Object specialParametersObject = null) {
            switch(scriptId) {
                // Only the Main script id produces a script; any other id returns null.
                case FeatureScriptNames.Main: return new Lcu2070MemoryHandler(commManager);
                default: return null;
            }
        }
        public FeatureViewModel GetViewModel(int featureVersion, string featureId = null, string readableName = null, Object specialParametersObject = null) {
            // The id and short name always come from FeatureSet.Lcu2070; only featureVersion is
            // taken from the caller.
            return new Lcu2070ViewModel(FeatureSet.Lcu2070.FeatureId, FeatureSet.Lcu2070.ShortName, featureVersion);
        }
        public void InitializeViewModel(IDeviceProperties properties, FeatureViewModel viewModel, NetworkNode readNode = null) { }
        public FeatureDataHandlerBase GetDataHandler(FeatureViewModel viewModel, IFeatures featureSet = null, PrivilegesData privilegesData = null) {
            // The as cast yields null when the view model is not an Lcu2070ViewModel, and that
            // null is what the handler receives.
            return new Lcu2070DataHandler(viewModel as Lcu2070ViewModel);
        }
    }

    public static class Lcu2070ModelValidator {
        /// <summary>
        /// Fallback for any stored group value that is not a key of
        /// Lcu2070ViewModelDefaults.GroupSettings.
        /// </summary>
        private const byte ALL_GROUPS_VALUE = 0x00;

        /// <summary>
        /// Throws ArgumentException unless the model is Lcu2070ViewModelData. Each of the four
        /// values is checked on its own, so a red value of 0x07 that is not a key becomes 0x00
        /// while valid purple, green and yellow values stay as they are.
        /// </summary>
        internal static void ApplyGroupDefaults(FeatureViewModel viewModel) {
            Lcu2070ViewModelData model = viewModel as Lcu2070ViewModelData;
            if (model == null) {
                throw new ArgumentException(string.Format(FeatureGenericStrings.Validator_IncorrectModelProvided, nameof(Lcu2070ViewModelData)));
            }
            Dictionary<byte, string> groupSettings = Lcu2070ViewModelDefaults.GroupSettings;
            if (!groupSettings.ContainsKey(model.RedGroupSettings.Value)) {
                model.RedGroupSettings.Value = ALL_GROUPS_VALUE;
            }
            if (!groupSettings.ContainsKey(model.PurpleGroupSettings.Value)) {
                model.PurpleGroupSettings.Value = ALL_GROUPS_VALUE;
            }
            if (!groupSettings.ContainsKey(model.GreenGroupSettings.Value)) {
                model.GreenGroupSettings.Value = ALL_GROUPS_VALUE;
            }
            if (!groupSettings.ContainsKey(model.YellowGroupSettings.Value)) {
                model.YellowGroupSettings.Value = ALL_GROUPS_VALUE;
            }
        }

        internal static void Validate(FeatureViewModel viewModel) {
            ApplyGroupDefaults(viewModel);
        }
    }
}

internal class Lcu2070DataHandler : FeatureDataHandlerBase, IFileDataHandler {
    public Lcu2070DataHandler(FeatureViewModel viewModel)
        : base(viewModel, FeatureSet.Lcu2070) {
    }
    /// <summary>
    /// Casts the base model to the concrete type and throws InvalidCastException if the base holds
    /// another model type; TempModel below works the same way.
    /// </summary>
    private new Lcu2070ViewModelData Model {
        get { return (Lcu2070ViewModelData)base.Model; }
    }
    private new Lcu2070ViewModelData TempModel {
        get { return (Lcu2070ViewModelData)base.TempModel; }
    }

    /// <summary>
    /// Needs all four items in the data, or it reports an error and returns null. The values are
    /// set on a clone, so Model is left unchanged. When allowLoadingConfiguration is false, the
    /// clone keeps the current values and is still validated and returned.
    /// </summary>
    public FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration) {
        if (data.ItemData.ContainsKey(FeatureSet.Lcu2070.RedGroupSettings) == false ||
           data.ItemData.ContainsKey(FeatureSet.Lcu2070.PurpleGroupSettings) == false ||
           data.ItemData.ContainsKey(FeatureSet.Lcu2070.GreenGroupSettings) == false ||
           data.ItemData.ContainsKey(FeatureSet.Lcu2070.YellowGroupSettings) == false) {
            InvokeErrorMessage(string.Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, FeatureId));
            return null;
        }
        FeatureItemData featureItem;

        var newModel = (Lcu2070ViewModelData)Model.Clone();

        if (allowLoadingConfiguration) {
            // Change events stay suspended while the four values are set one after another, and
            // are resumed once all four are in place.
            newModel.SuspendEvents();

            featureItem = data.ItemData[FeatureSet.Lcu2070.RedGroupSettings];
            // Reads row 0 of a table whose column has the item's own name, as GetFeatureData
            // writes it. An empty table throws IndexOutOfRangeException, and a stored value that
            // is not boxed as a byte throws InvalidCastException.
            newModel.RedGroupSettings.Value = (byte)featureItem.FeatureData.Rows[0][FeatureSet.Lcu2070.RedGroupSettings];

            featureItem = data.ItemData[FeatureSet.Lcu2070.PurpleGroupSettings];
            newModel.PurpleGroupSettings.Value = (byte)featureItem.FeatureData.Rows[0][FeatureSet.Lcu2070.PurpleGroupSettings];

            featureItem = data.ItemData[FeatureSet.Lcu2070.GreenGroupSettings];
            newModel.GreenGroupSettings.Value = (byte)featureItem.FeatureData.Rows[0][FeatureSet.Lcu2070.GreenGroupSettings];

            featureItem = data.ItemData[FeatureSet.Lcu2070.YellowGroupSettings];
            newModel.YellowGroupSettings.Value = (byte)featureItem.FeatureData.Rows[0][FeatureSet.Lcu2070.YellowGroupSettings];

            newModel.ResumeEvents();
        }

        newModel.Validate();
        return newModel;
    }

    /// <summary>
    /// Always returns a FeatureData carrying the id, extension and version. ItemData stays empty
    /// when the model is invalid, in which case an error is also reported, or when allowSaving is
    /// false.
    /// </summary>
    public FeatureData GetFeatureData(bool allowSaving) {
        FeatureData data = new FeatureData(FeatureId, Model.FeatureIdExtension, Model.FeatureVersion);
        if (Model.IsValid == false) {
            InvokeErrorMessage(string.Format(FeatureGenericStrings.DataHandler_Error_FeatureDataIsInvalid, FeatureId));
            return data;
        }

        if (allowSaving) {
            FeatureItemData featureItem;
            DataTable tempTable;

            // Each item becomes a table and a column both named after the item key, holding one
            // row. This is the shape SetFeatureData reads back with Rows[0][key].
            tempTable = new DataTable(FeatureSet.Lcu2070.RedGroupSettings);
            tempTable.Columns.Add(FeatureSet.Lcu2070.RedGroupSettings, typeof(byte));
            tempTable.Rows.Add(Model.RedGroupSettings.Value);
            featureItem = new FeatureItemData { ItemName = FeatureSet.Lcu2070.RedGroupSettings, FeatureData = tempTable };
            data.ItemData.Add(featureItem.ItemName, featureItem);

            tempTable = new DataTable(FeatureSet.Lcu2070.PurpleGroupSettings);
            tempTable.Columns.Add(FeatureSet.Lcu2070.PurpleGroupSettings, typeof(byte));
            tempTable.Rows.Add(Model.PurpleGroupSettings.Value);
            featureItem = new FeatureItemData { ItemName = FeatureSet.Lcu2070.PurpleGroupSettings, FeatureData = tempTable };
            data.ItemData.Add(featureItem.ItemName, featureItem);

            tempTable = new DataTable(FeatureSet.Lcu2070.GreenGroupSettings);
            tempTable.Columns.Add(FeatureSet.Lcu2070.GreenGroupSettings, typeof(byte));
            tempTable.Rows.Add(Model.GreenGroupSettings.Value);
            featureItem = new FeatureItemData { ItemName = FeatureSet.Lcu2070.GreenGroupSettings, FeatureData = tempTable };
            data.ItemData.Add(featureItem.ItemName, featureItem);

            tempTable = new DataTable(FeatureSet.Lcu2070.YellowGroupSettings);
            tempTable.Columns.Add(FeatureSet.Lcu2070.YellowGroupSettings, typeof(byte));
            tempTable.Rows.Add(Model.YellowGroupSettings.Value);
            featureItem = new FeatureItemData { ItemName = FeatureSet.Lcu2070.YellowGroupSettings, FeatureData = tempTable };
            data.ItemData.Add(featureItem.ItemName, featureItem);
        }

        return data;
    }
    /// <summary>
    /// Checks the same IsValid flag that GetFeatureData uses to decide whether to write items.
    /// </summary>
    public bool IsDataValidForSaving() {
        return base.Model.IsValid;
    }

    /// <summary>
    /// Reacts only to the GroupValues name, the name used to tag both queued reads and writes. The
    /// values go into TempModel, not Model. Each table must hold at least a first row, and
    /// Field&lt;byte&gt; throws on DBNull or a value of another type.
    /// </summary>
    public override void HandleFeatureDataReceived(string featureName) {
        if (featureName == FeatureSet.Lcu2070.GroupValues) {
            DataTable tempTable;

            tempTable = Script.GetData(FeatureSet.Lcu2070.RedGroupSettings);
            TempModel.RedGroupSettings.Value = tempTable.Rows[0].Field<byte>(FeatureSet.Lcu2070.RedGroupSettings);

            tempTable = Script.GetData(FeatureSet.Lcu2070.PurpleGroupSettings);
            TempModel.PurpleGroupSettings.Value = tempTable.Rows[0].Field<byte>(FeatureSet.Lcu2070.PurpleGroupSettings);

            tempTable = Script.GetData(FeatureSet.Lcu2070.GreenGroupSettings);
            TempModel.GreenGroupSettings.Value = tempTable.Rows[0].Field<byte>(FeatureSet.Lcu2070.GreenGroupSettings);

            tempTable = Script.GetData(FeatureSet.Lcu2070.YellowGroupSettings);
            TempModel.YellowGroupSettings.Value = tempTable.Rows[0].Field<byte>(FeatureSet.Lcu2070.YellowGroupSettings);
        }
    }

    public override void ReadConfiguration() {
        // A direct cast, so a script that is not an Lcu2070Script throws InvalidCastException
        // here.
        Lcu2070Script lcu2070Script = (Lcu2070Script)Script;
        ExecuteReadWriteFunction(() => lcu2070Script.ReadFromDevice(ReadNode),
            FeatureSet.Lcu2070.GroupValues);
    }

    public override void WriteConfiguration() {
        Lcu2070Script lcu2070Script = (Lcu2070Script)Script;
        // The byte order is red, purple, green, yellow; for example values 1, 0, 2, 0 give {1, 0,
        // 2, 0}. The values come from Model, not TempModel.
        byte[] data = new byte[] { Model.RedGroupSettings.Value, Model.PurpleGroupSettings.Value, Model.GreenGroupSettings.Value, Model.YellowGroupSettings.Value };
        ExecuteReadWriteFunction(() => lcu2070Script.WriteToDevice(data, WriteNode),
            FeatureSet.Lcu2070.GroupValues);
    }
}

/// <summary>
/// Subclasses supply the device messages through ReadGroupValues and WriteGroupValues. This base
/// keeps the four result tables and queues those calls.
/// </summary>
internal abstract class Lcu2070Script : FeatureScript {
    protected Lcu2070Script(ICommunicationManager commManager)
        : base(commManager) {
        // Each color gets one table with a single byte column named after its key, registered once
        // per script instance in FeatureData.
        DataTable redGroupTable = new DataTable(FeatureSet.Lcu2070.RedGroupSettings);
        redGroupTable.Columns.Add(FeatureSet.Lcu2070.RedGroupSettings, typeof(byte));
        base.FeatureData.Add(FeatureSet.Lcu2070.RedGroupSettings, redGroupTable);

        DataTable purpleGroupTable = new DataTable(FeatureSet.Lcu2070.PurpleGroupSettings);
        purpleGroupTable.Columns.Add(FeatureSet.Lcu2070.PurpleGroupSettings, typeof(byte));
        base.FeatureData.Add(FeatureSet.Lcu2070.PurpleGroupSettings, purpleGroupTable);

        DataTable greenGroupTable = new DataTable(FeatureSet.Lcu2070.GreenGroupSettings);
        greenGroupTable.Columns.Add(FeatureSet.Lcu2070.GreenGroupSettings, typeof(byte));
        base.FeatureData.Add(FeatureSet.Lcu2070.GreenGroupSettings, greenGroupTable);

        DataTable yellowGroupTable = new DataTable(FeatureSet.Lcu2070.YellowGroupSettings);
        yellowGroupTable.Columns.Add(FeatureSet.Lcu2070.YellowGroupSettings, typeof(byte));
        base.FeatureData.Add(FeatureSet.Lcu2070.YellowGroupSettings, yellowGroupTable);
    }

    #region First message - Group Settings

    protected abstract void ReadGroupValues(NetworkNode node);

    internal void ReadFromDevice(NetworkNode node) {
        // Rows left from an earlier read are cleared before the new read is queued, because
        // HandleFeatureDataReceived reads Rows[0] of each table.
        base.FeatureData[FeatureSet.Lcu2070.RedGroupSettings].Clear();
        base.FeatureData[FeatureSet.Lcu2070.PurpleGroupSettings].Clear();
        base.FeatureData[FeatureSet.Lcu2070.GreenGroupSettings].Clear();
        base.FeatureData[FeatureSet.Lcu2070.YellowGroupSettings].Clear();

        // The read is queued with READ status under GroupValues, which is the name
        // HandleFeatureDataReceived checks before copying values.
        base.QueueAction(() => ReadGroupValues(node), FeatureSet.Lcu2070.GroupValues, CommLayerInterface.ReadWriteStatus.READ, node);
    }

    protected abstract void WriteGroupValues(byte[] data, NetworkNode node);

    /// <summary>
    /// The lambda captures the array reference, so any change the caller makes to the array before
    /// the queued action runs also changes what is written.
    /// </summary>
    internal void WriteToDevice(byte[] data, NetworkNode node) {
        base.QueueAction(() => WriteGroupValues(data, node), FeatureSet.Lcu2070.GroupValues, CommLayerInterface.ReadWriteStatus.WRITE, node);
    }

    #endregion First message - Group Settings
}
