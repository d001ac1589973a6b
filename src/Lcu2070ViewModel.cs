/*
 * Keeps the four colour group settings as byte FeatureValues bound to the model, so each
 * assignment raises a property change on the model that owns them. Clone builds a new instance and
 * copies the id extension, the validity and the four values into it. Validate hands the model to
 * Lcu2070ModelValidator. Lcu2070ViewModel adds nothing to the data class. Lcu2070ViewModelDefaults
 * maps the setting bytes 0 to 4 to display names.
 */
using System.Collections.Generic;
using FeatureGenerics.ViewModel;
namespace FeatureLcu2070 {
    /// <summary>
    /// The four colour group settings of an LCU2070 unit.
    /// </summary>
    public class Lcu2070ViewModelData : FeatureViewModel {
        public Lcu2070ViewModelData(string featureId, string readableName, int featureVersion)
            : base(featureId, readableName, featureVersion) {
            // nameof makes the changed-property name reported for each value match its property
            // name.
            RedGroupSettings = new FeatureValue<byte>(this, nameof(RedGroupSettings));
            PurpleGroupSettings = new FeatureValue<byte>(this, nameof(PurpleGroupSettings));
            GreenGroupSettings = new FeatureValue<byte>(this, nameof(GreenGroupSettings));
            YellowGroupSettings = new FeatureValue<byte>(this, nameof(YellowGroupSettings));
        }
        public FeatureValue<byte> RedGroupSettings { get; private set; }
        public FeatureValue<byte> PurpleGroupSettings { get; private set; }
        public FeatureValue<byte> GreenGroupSettings { get; private set; }
        public FeatureValue<byte> YellowGroupSettings { get; private set; }

        public override FeatureViewModel Clone() {
            // The constructor creates new FeatureValue objects, so the clone shares no value
            // holders with this model, and setting its values raises events only on the clone.
            // FeatureDataHandlerBase uses Clone to build TempModel, so TempModel changes
            // independently of Model.
            Lcu2070ViewModelData clone = new Lcu2070ViewModelData(base.FeatureId, base.ReadableName, base.FeatureVersion);
            clone.FeatureIdExtension = base.FeatureIdExtension;
            clone.IsValid = base.IsValid;
            clone.RedGroupSettings.Value = RedGroupSettings.Value;
            clone.PurpleGroupSettings.Value = PurpleGroupSettings.Value;
            clone.GreenGroupSettings.Value = GreenGroupSettings.Value;
            clone.YellowGroupSettings.Value = YellowGroupSettings.Value;
            return clone;
        }

        public override void Validate() {
            Lcu2070ModelValidator.Validate(this);
        }
    }

    public class Lcu2070ViewModel : Lcu2070ViewModelData {
        public Lcu2070ViewModel(string featureId, string readableName, int featureVersion)
            : base(featureId, readableName, featureVersion) {
        }
    }

    public static class Lcu2070ViewModelDefaults {
        /// <summary>
        /// The known group settings; zero, all groups, is the validator's fallback.
        /// </summary>
        public static readonly Dictionary<byte, string> GroupSettings = new Dictionary<byte, string> {
            { 0x00, "All groups" },
            { 0x01, "Group 1" },
            { 0x02, "Group 2" },
            { 0x03, "Group 3" },
            { 0x04, "Group 4" }
        };
    }
}
