/*
 * Runs the plug-in over the in-memory communication manager. Each test builds handlers through
 * NewHandler, which wires the model, the handler, the main script and one node, and collects error
 * messages in errors. xUnit creates a new class instance for each Fact, so the memory, the node
 * and errors start empty every time.
 */
using System;
using System.Collections.Generic;
using CommLayer;
using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using NetworkLayout;
using Xunit;
namespace FeatureLcu2070.Tests {
    public class FeatureLcu2070Tests {
        private readonly MemoryCommunicationManager commManager = new MemoryCommunicationManager();
        private readonly NetworkNode node = new NetworkNode { Name = "node" };
        private readonly List<string> errors = new List<string>();

        // Joins the plug-in's parts as the host does.
        private Lcu2070DataHandler NewHandler(byte red, byte purple, byte green, byte yellow) {
            FeatureLcu2070 plugin = new FeatureLcu2070();
            Lcu2070ViewModelData model = (Lcu2070ViewModelData)plugin.GetViewModel(1);
            model.RedGroupSettings.Value = red;
            model.PurpleGroupSettings.Value = purple;
            model.GreenGroupSettings.Value = green;
            model.YellowGroupSettings.Value = yellow;
            // The handler clones the model when it is built, so the values set above are already
            // in TempModel.
            Lcu2070DataHandler handler = (Lcu2070DataHandler)plugin.GetDataHandler(model);
            handler.Script = plugin.GetScript(FeatureScriptNames.Main, commManager);
            handler.ReadNode = node;
            handler.WriteNode = node;
            handler.ErrorMessage += errors.Add;
            return handler;
        }

        private static void AssertValues(FeatureViewModel viewModel, params byte[] expected) {
            Lcu2070ViewModelData model = (Lcu2070ViewModelData)viewModel;
            Assert.Equal(expected, new byte[] { model.RedGroupSettings.Value, model.PurpleGroupSettings.Value, model.GreenGroupSettings.Value, model.YellowGroupSettings.Value });
        }

        [Fact]
        public void ReadConfigurationFillsTempModelFromDeviceEachTime() {
            Lcu2070DataHandler handler = NewHandler(0, 0, 0, 0);
            commManager.WriteMemory(node, 0x00, new byte[] { 1, 2, 3, 4 });
            handler.ReadConfiguration();
            AssertValues(handler.TempModel, 1, 2, 3, 4);

            // The second read uses reversed bytes. TempModel must then show the new values, not
            // those from the first read.
            commManager.WriteMemory(node, 0x00, new byte[] { 4, 3, 2, 1 });
            handler.ReadConfiguration();
            AssertValues(handler.TempModel, 4, 3, 2, 1);
            Assert.Empty(errors);
        }

        [Fact]
        public void WriteConfigurationStoresModelInDeviceMemory() {
            NewHandler(1, 2, 3, 4).WriteConfiguration();
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, commManager.ReadMemory(node, 0x00, 4));
            Assert.Empty(errors);
        }

        [Fact]
        public void SavedDataLoadsIntoFreshHandlerWithUnknownValuesReset() {
            // The test expects 0x7F, which is not a key in GroupSettings, to come back as 0 after
            // the round trip.
            FeatureData data = NewHandler(1, 0x7F, 3, 4).GetFeatureData(true);
            AssertValues(NewHandler(0, 0, 0, 0).SetFeatureData(data, true, true), 1, 0, 3, 4);
            Assert.Empty(errors);
        }

        [Fact]
        public void SetFeatureDataRejectsMissingItemAndSkipsConfigurationWhenNotAllowed() {
            Lcu2070DataHandler handler = NewHandler(0x7F, 2, 3, 4);
            FeatureData data = NewHandler(1, 1, 1, 1).GetFeatureData(true);
            // When configuration loading is not allowed, the saved 1s are not applied. The
            // returned model keeps the handler's values, with red 0x7F shown as 0, while Model
            // itself still holds 0x7F.
            AssertValues(handler.SetFeatureData(data, true, false), 0, 2, 3, 4);
            AssertValues(handler.Model, 0x7F, 2, 3, 4);
            Assert.Empty(errors);

            // Without the yellow item the load fails: the result is null and exactly one error is
            // raised.
            data.ItemData.Remove(FeatureSet.Lcu2070.YellowGroupSettings);
            Assert.Null(handler.SetFeatureData(data, true, true));
            Assert.Single(errors);
        }

        [Fact]
        public void GetFeatureDataHoldsNoItemsWhenInvalidOrNotSaving() {
            Lcu2070DataHandler handler = NewHandler(1, 2, 3, 4);
            // Passing allowSaving as false gives no items and no error.
            Assert.Empty(handler.GetFeatureData(false).ItemData);
            Assert.Empty(errors);

            // An invalid Model blocks saving. GetFeatureData(true) then returns no items and
            // raises one error.
            handler.Model.IsValid = false;
            Assert.False(handler.IsDataValidForSaving());
            Assert.Empty(handler.GetFeatureData(true).ItemData);
            Assert.Single(errors);
        }

        [Fact]
        public void ValidatorRejectsOtherModelsAndPluginOtherScripts() {
            // The validator throws ArgumentException for a model that is not an LCU2070 model, and
            // GetScript returns null for an unknown script id.
            Assert.Throws<ArgumentException>(() => Lcu2070ModelValidator.Validate(new OtherViewModel()));
            Assert.Null(new FeatureLcu2070().GetScript("Other", commManager));
        }

        private class OtherViewModel : FeatureViewModel {
            public OtherViewModel() : base("Other", "Other", 1) { }
            public override FeatureViewModel Clone() { return this; }
            public override void Validate() { }
        }
    }
}
