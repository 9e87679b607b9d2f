/*
 * Stores user settings as JSON in PlayerPrefs and applies them to the quality level, the screen
 * mode and any listeners. Awake records the instance and loads the data, so Apply can only run
 * after Awake. Apply then raises Changed, and ApplyAndSave applies the settings before writing
 * them.
 */
using System;
using UnityEngine;

namespace LastLie.Core
{
    [Serializable]
    public class SettingsData
    {
        public int resolutionWidth;
        public int resolutionHeight;
        public bool fullscreen = true;
        /// <summary>
        /// A value of -1, or any index outside QualitySettings.names, leaves the current quality
        /// level unchanged.
        /// </summary>
        public int quality = -1;
        public float masterVolume = 0.8f;
        public float musicVolume = 0.5f;
        public float sfxVolume = 0.8f;
        public float mouseSensitivity = 1f;
    }

    public class SettingsService : MonoBehaviour
    {
        public static SettingsService Instance { get; private set; }
        public SettingsData Data { get; private set; }

        public event Action Changed;

        private void Awake()
        {
            Instance = this;
            Load();
        }

        private void Load()
        {
            var json = PlayerPrefs.GetString(GameConstants.PrefsSettings, "");
            try
            {
                // An empty stored string gives defaults. Malformed JSON throws and is caught
                // below, and a null result is replaced after the try.
                Data = string.IsNullOrEmpty(json) ? new SettingsData() : JsonUtility.FromJson<SettingsData>(json);
            }
            catch (Exception)
            {
                Data = new SettingsData();
            }
            Data = Data ?? new SettingsData();
        }

        public void Save()
        {
            PlayerPrefs.SetString(GameConstants.PrefsSettings, JsonUtility.ToJson(Data));
            PlayerPrefs.Save();
        }

        public void Apply()
        {
            if (Data.quality >= 0 && Data.quality < QualitySettings.names.Length)
            {
                QualitySettings.SetQualityLevel(Data.quality, true);
            }
            // Batch mode, the editor and automated runs keep their window as it is. A width or
            // height of 0 means the main display's native size.
            if (!Application.isBatchMode && !Application.isEditor && !CommandLineArgs.Automated)
            {
                var w = Data.resolutionWidth > 0 ? Data.resolutionWidth : Display.main.systemWidth;
                var h = Data.resolutionHeight > 0 ? Data.resolutionHeight : Display.main.systemHeight;
                var mode = Data.fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
                // The call is skipped when the screen already matches, so applying unchanged
                // settings does not reset the window.
                if (Screen.width != w || Screen.height != h || Screen.fullScreenMode != mode)
                {
                    Screen.SetResolution(w, h, mode);
                }
            }
            Changed?.Invoke();
        }

        public void ApplyAndSave()
        {
            Apply();
            Save();
        }
    }
}
