// Stand-in for the configuration tool's feature framework (the FeatureGenerics namespaces), which
// is not in this repository: only the members that the plug-in, the example and the tests call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using CommLayer;
using DeviceLayerInterface;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Managers;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using NetworkLayout;
using Utility;

namespace FeatureGenerics {
    public class Feature {
        public Feature(string featureId, string shortName) {
            FeatureId = featureId;
            ShortName = shortName;
        }
        public string FeatureId { get; private set; }
        public string ShortName { get; private set; }
    }

    public class Lcu2070Feature : Feature {
        public Lcu2070Feature() : base("Lcu2070", "LCU2070") { }
        public string GroupValues { get { return nameof(GroupValues); } }
        public string RedGroupSettings { get { return nameof(RedGroupSettings); } }
        public string PurpleGroupSettings { get { return nameof(PurpleGroupSettings); } }
        public string GreenGroupSettings { get { return nameof(GreenGroupSettings); } }
        public string YellowGroupSettings { get { return nameof(YellowGroupSettings); } }
    }

    public static class FeatureSet {
        public static readonly Lcu2070Feature Lcu2070 = new Lcu2070Feature();
    }

    public static class FeatureGenericStrings {
        public const string Validator_IncorrectModelProvided = "The validator needs a {0} model.";
        public const string DataHandler_Error_WhileLoadingFeatureValues = "The values of feature {0} could not be loaded.";
        public const string DataHandler_Error_FeatureDataIsInvalid = "The data of feature {0} is invalid.";
    }
}

namespace FeatureGenerics.Managers {
    public interface IFeatures { }
}

namespace FeatureGenerics.Interfaces {
    public interface IFeaturePlugin {
        string FeatureId { get; }
        FeatureScript GetScript(string scriptId, ICommunicationManager commManager, Object specialParametersObject = null);
        FeatureViewModel GetViewModel(int featureVersion, string featureId = null, string readableName = null, Object specialParametersObject = null);
        void InitializeViewModel(IDeviceProperties properties, FeatureViewModel viewModel, NetworkNode readNode = null);
        FeatureDataHandlerBase GetDataHandler(FeatureViewModel viewModel, IFeatures featureSet = null, PrivilegesData privilegesData = null);
    }
}

namespace FeatureGenerics.ViewModel {
    public abstract class FeatureViewModel : INotifyPropertyChanged {
        private readonly List<string> pendingChanges = new List<string>();
        private bool eventsSuspended;

        protected FeatureViewModel(string featureId, string readableName, int featureVersion) {
            FeatureId = featureId;
            ReadableName = readableName;
            FeatureVersion = featureVersion;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public string FeatureId { get; private set; }
        public string ReadableName { get; private set; }
        public int FeatureVersion { get; private set; }
        public string FeatureIdExtension { get; set; }
        public bool IsValid { get; set; } = true;

        public abstract FeatureViewModel Clone();
        public abstract void Validate();

        public void SuspendEvents() {
            eventsSuspended = true;
        }

        public void ResumeEvents() {
            eventsSuspended = false;
            foreach (string propertyName in pendingChanges) {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            pendingChanges.Clear();
        }

        internal void RaisePropertyChanged(string propertyName) {
            if (eventsSuspended) {
                if (!pendingChanges.Contains(propertyName)) {
                    pendingChanges.Add(propertyName);
                }
                return;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class FeatureValue<T> {
        private readonly FeatureViewModel owner;
        private readonly string propertyName;
        private T value;

        public FeatureValue(FeatureViewModel owner, string propertyName) {
            this.owner = owner;
            this.propertyName = propertyName;
        }
        public T Value {
            get { return value; }
            set {
                this.value = value;
                owner.RaisePropertyChanged(propertyName);
            }
        }
    }
}

namespace FeatureGenerics.Scripts {
    public static class FeatureScriptNames {
        public const string Main = "Main";
    }

    public abstract class FeatureScript {
        private readonly Queue<Tuple<Action, string, CommLayerInterface.ReadWriteStatus>> actions = new Queue<Tuple<Action, string, CommLayerInterface.ReadWriteStatus>>();

        protected FeatureScript(ICommunicationManager commManager) {
            CommManager = commManager;
        }
        /// <summary>Raised with the action's name after each queued READ action has run.</summary>
        public event Action<string> FeatureDataReceived;
        protected ICommunicationManager CommManager { get; private set; }
        protected Dictionary<string, DataTable> FeatureData { get; } = new Dictionary<string, DataTable>();

        public DataTable GetData(string name) {
            return FeatureData[name];
        }

        protected void QueueAction(Action action, string name, CommLayerInterface.ReadWriteStatus status, NetworkNode node) {
            actions.Enqueue(Tuple.Create(action, name, status));
        }

        public void RunQueue() {
            while (actions.Count > 0) {
                Tuple<Action, string, CommLayerInterface.ReadWriteStatus> queued = actions.Dequeue();
                queued.Item1();
                if (queued.Item3 == CommLayerInterface.ReadWriteStatus.READ) {
                    FeatureDataReceived?.Invoke(queued.Item2);
                }
            }
        }
    }
}

namespace FeatureGenerics.DataHandler {
    public class FeatureItemData {
        public string ItemName { get; set; }
        public DataTable FeatureData { get; set; }
    }

    public class FeatureData {
        public FeatureData(string featureId, string featureIdExtension, int featureVersion) {
            FeatureId = featureId;
            FeatureIdExtension = featureIdExtension;
            FeatureVersion = featureVersion;
        }
        public string FeatureId { get; private set; }
        public string FeatureIdExtension { get; private set; }
        public int FeatureVersion { get; private set; }
        public Dictionary<string, FeatureItemData> ItemData { get; } = new Dictionary<string, FeatureItemData>();
    }

    public interface IFileDataHandler {
        FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration);
        FeatureData GetFeatureData(bool allowSaving);
        bool IsDataValidForSaving();
    }

    public abstract class FeatureDataHandlerBase {
        private FeatureScript script;

        protected FeatureDataHandlerBase(FeatureViewModel viewModel, Feature feature) {
            Model = viewModel;
            TempModel = viewModel.Clone();
            FeatureId = feature.FeatureId;
        }
        public event Action<string> ErrorMessage;
        public FeatureViewModel Model { get; private set; }
        public FeatureViewModel TempModel { get; private set; }
        public string FeatureId { get; private set; }
        public NetworkNode ReadNode { get; set; }
        public NetworkNode WriteNode { get; set; }
        public FeatureScript Script {
            get { return script; }
            set {
                if (script != null) {
                    script.FeatureDataReceived -= HandleFeatureDataReceived;
                }
                script = value;
                if (script != null) {
                    script.FeatureDataReceived += HandleFeatureDataReceived;
                }
            }
        }

        protected void InvokeErrorMessage(string message) {
            ErrorMessage?.Invoke(message);
        }

        protected void ExecuteReadWriteFunction(Action function, string featureName) {
            try {
                function();
                Script.RunQueue();
            } catch (Exception exception) {
                InvokeErrorMessage(featureName + ": " + exception.Message);
            }
        }

        public virtual void HandleFeatureDataReceived(string featureName) { }
        public abstract void ReadConfiguration();
        public abstract void WriteConfiguration();
    }
}
