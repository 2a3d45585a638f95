// Stand-in for UI.Core's request from a dynamic table to load a preset into it or save it as a preset.
using System;
using System.Data;
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.Events.Presets
{
    public class PresetsMessageEventArgs : EventArgs
    {
        private PresetsMessageEventArgs(PresetNotification type, int presetId, DataTable presetData)
        {
            Type = type;
            PresetId = presetId;
            PresetData = presetData;
        }

        public PresetNotification Type { get; }

        /// <summary>Id of the table the presets belong to.</summary>
        public int PresetId { get; }

        public DataTable PresetData { get; }

        public static PresetsMessageEventArgs LoadPreset(int presetId, DataTable presetData) => new PresetsMessageEventArgs(PresetNotification.Load, presetId, presetData);

        public static PresetsMessageEventArgs SavePreset(int presetId, DataTable presetData) => new PresetsMessageEventArgs(PresetNotification.Save, presetId, presetData);
    }
}
