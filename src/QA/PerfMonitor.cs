/*
 * Reads render and memory counters through Unity profiler recorders and averages frame time over
 * half-second windows. F3 shows the result in an on-screen text overlay, and the -stats switch
 * writes it to the QA log every five seconds. The recorders start in OnEnable and are disposed in
 * OnDisable, so counters are read only while the component is enabled. The overlay is created on
 * the first toggle.
 */
using LastLie.Core;
using LastLie.UI;
using LastLie.Utilities;
using TMPro;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LastLie.QA
{
    /// <summary>Draw call / triangle / frame time readout. F3 toggles the overlay, -stats logs it.</summary>
    public class PerfMonitor : MonoBehaviour
    {
        /// <summary>
        /// Each recorder holds one sample, which is overwritten every frame and summed across the
        /// frame. Summary reads LastValue.
        /// </summary>
        ProfilerRecorder _drawCalls, _batches, _setPass, _tris, _gcMem, _sysMem;
        TextMeshProUGUI _overlay;
        bool _show;
        float _accum, _logAt;
        int _frames;
        float _fps, _ms, _worstMs, _windowWorst;

        const ProfilerRecorderOptions RecorderOptions =
            ProfilerRecorderOptions.WrapAroundWhenCapacityReached | ProfilerRecorderOptions.SumAllSamplesInFrame;

        void OnEnable()
        {
            _drawCalls = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Draw Calls Count",
                1, RecorderOptions);
            _batches = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Batches Count",
                1, RecorderOptions);
            _setPass = ProfilerRecorder.StartNew(ProfilerCategory.Render, "SetPass Calls Count",
                1, RecorderOptions);
            _tris = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Triangles Count",
                1, RecorderOptions);
            _gcMem = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "GC Used Memory",
                1, RecorderOptions);
            _sysMem = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "System Used Memory",
                1, RecorderOptions);
            // The first stats log comes five seconds after enabling.
            _logAt = Time.realtimeSinceStartup + 5;
        }

        void OnDisable()
        {
            _drawCalls.Dispose();
            _batches.Dispose();
            _setPass.Dispose();
            _tris.Dispose();
            _gcMem.Dispose();
            _sysMem.Dispose();
        }

        void Update()
        {
            // Unscaled time keeps the readout independent of the game's time scale.
            float dt = Time.unscaledDeltaTime;
            _accum += dt;
            _frames++;
            _windowWorst = Mathf.Max(_windowWorst, dt * 1000f);
            if (_accum >= 0.5f)
            {
                // For example, 30 frames in 0.5 seconds give fps 60 and ms about 16.7. Worst is
                // the longest single frame in that window.
                _fps = _frames / _accum;
                _ms = _accum / _frames * 1000f;
                _worstMs = _windowWorst;
                _accum = 0;
                _frames = 0;
                _windowWorst = 0;
            }
            if (Keyboard.current != null && Keyboard.current.f3Key.wasPressedThisFrame) Toggle();
            if (_show && _overlay != null) _overlay.text = Summary(true);
            if (CommandLineArgs.Has("-stats") && Time.realtimeSinceStartup >= _logAt)
            {
                _logAt = Time.realtimeSinceStartup + 5;
                QaLog.Info("PERF", Summary(false));
            }
        }

        string Summary(bool rich)
        {
            // The overlay puts each group on its own line, while the log keeps everything on one
            // line.
            string nl = rich ? "\n" : "  ";
            return $"fps={_fps:0} ms={_ms:0.0} worst={_worstMs:0.0}{nl}" +
                   $"draws={_drawCalls.LastValue} batches={_batches.LastValue} setpass={_setPass.LastValue} tris={_tris.LastValue / 1000}k{nl}" +
                   $"gc={_gcMem.LastValue / (1024 * 1024)}MB sys={_sysMem.LastValue / (1024 * 1024)}MB";
        }

        void Toggle()
        {
            _show = !_show;
            // Created on the first toggle once a UIManager exists. A toggle without one only flips
            // the flag.
            if (_overlay == null && UIManager.Instance != null)
            {
                _overlay = UIFactory.Text(UIManager.Instance.Canvas.transform, "", 15,
                    new Color(0.7f, 1f, 0.8f), TextAlignmentOptions.TopLeft, FontStyles.Normal);
                // Anchored to the top-left corner, 12 in and 8 down, sized 520 by 80.
                UIFactory.Place(_overlay.rectTransform, new Vector2(0, 1), new Vector2(0, 1), new Vector2(12, -8),
                    new Vector2(520, 80));
            }
            if (_overlay != null) _overlay.gameObject.SetActive(_show);
        }
    }
}
