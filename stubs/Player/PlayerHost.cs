// Stand-in of the Unity player: runs frames of the project's scenes at a fixed step in real time
// and turns commands into the player's mouse and keyboard: click, rclick, type, key, worldclick,
// drag, wait, show and quit. PATH names an object by the names from a root object down, or by
// the end of that path; of several siblings of one name, each is named with its index, "name[i]".
using System;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using VelteTo.Main;

namespace Player
{
    public class PlayerHost
    {
        public const float FrameSeconds = 1f / 30f;

        public PlayerHost(string dataFolder)
        {
            System.IO.Directory.CreateDirectory(dataFolder);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataFolder);
        }

        public bool HasQuit { get; private set; }

        /// <summary>How long each frame sleeps in real time, so that the network keeps pace.</summary>
        public int FrameSleepMilliseconds { get; set; } = (int)(FrameSeconds * 1000);

        public void Start()
        {
            ProjectStart.Install();
            EngineHost.LoadScene(ProjectStart.FirstScene);
            Frames(1f);
        }

        /// <summary>
        /// Each pass of this loop advances the engine by the fixed FrameSeconds step and then
        /// sleeps for FrameSleepMilliseconds, so for example "wait 1" runs about 30 frames of 1/30
        /// s each. The Unity player instead runs frames as fast as its target frame rate or vsync
        /// allows, with a Time.deltaTime that varies from frame to frame.
        /// </summary>
        public void Frames(float seconds)
        {
            for (float t = 0f; t < seconds && !HasQuit; t += FrameSeconds)
            {
                EngineHost.Tick(FrameSeconds);
                if (FrameSleepMilliseconds > 0) Thread.Sleep(FrameSleepMilliseconds);
                if (EngineHost.QuitRequested) Quit();
            }
        }

        public void Quit()
        {
            if (HasQuit) return;
            EngineHost.Quit();
            HasQuit = true;
        }

        public void Execute(string line)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "click": Require(EngineHost.Click(Find(rest)), rest); break;
                case "rclick": Require(EngineHost.Click(Find(rest), 1), rest); break;
                case "type":
                    string[] parts = rest.Split(' ', 2);
                    Require(EngineHost.Type(Find(parts[0]), parts.Length > 1 ? parts[1] : ""), parts[0]);
                    break;
                case "key":
                    if (!Enum.TryParse(rest, true, out KeyCode key)) throw new ArgumentException($"no key {rest}");
                    EngineHost.PressKey(key);
                    break;
                case "worldclick": WorldClick(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)); break;
                case "drag":
                    string[] ends = rest.Split(' ', 2);
                    Require(EngineHost.Drag(Find(ends[0]), Find(ends[1].Trim())), rest);
                    break;
                case "wait": Frames(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); return;
                case "show": Console.Write(Show(rest)); return;
                case "quit": Quit(); return;
                default: throw new ArgumentException($"unknown command {words[0]}");
            }

            Frames(FrameSeconds);
        }

        private static void Require(bool done, string path)
        {
            if (!done) throw new ArgumentException($"{path} can't be reached");
        }

        private static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + NameOf(t);

        /// <summary>The object's name, with its index among the siblings of the same name where there are several ("InventoryItem(Clone)[3]").</summary>
        private static string NameOf(Transform t)
        {
            Transform[] same = t.parent.Cast<Transform>().Where(s => s.name == t.name).ToArray();
            return same.Length > 1 ? $"{t.name}[{Array.IndexOf(same, t)}]" : t.name;
        }

        /// <summary>The active object at the path, or whose path ends with it.</summary>
        public static GameObject Find(string path)
        {
            Transform[] all = UnityEngine.Object.FindObjectsOfType<Transform>();
            Transform found = all.FirstOrDefault(t => PathOf(t) == path) ?? all.FirstOrDefault(t => PathOf(t).EndsWith("/" + path));
            return found != null ? found.gameObject : throw new ArgumentException($"no active object {path}");
        }

        private void WorldClick(string[] args)
        {
            var point = new Vector3(float.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture), 0f,
                float.Parse(args[1], System.Globalization.CultureInfo.InvariantCulture));
            if (Physics.Raycast(point + Vector3.up * 500f, Vector3.down, out RaycastHit hit, 1000f)) point = hit.point;
            Camera camera = Camera.main ?? throw new ArgumentException("no main camera");
            EngineHost.SetMousePosition(camera.WorldToScreenPoint(point));
            EngineHost.PressKey(args.Length > 2 && args[2] == "right" ? KeyCode.Mouse1 : KeyCode.Mouse0);
        }

        /// <summary>The visible widgets under the path (or everywhere) with their texts and values, and the sounds playing, particles and colour grading there.</summary>
        public static string Show(string path)
        {
            var text = new StringBuilder();
            Transform[] roots = path.Length > 0 ? new[] { Find(path).transform }
                : UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToArray();
            foreach (Transform root in roots) Describe(root, text);
            return text.ToString();
        }

        private static void Describe(Transform t, StringBuilder text)
        {
            if (!t.gameObject.activeInHierarchy) return;
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group != null && group.alpha <= 0f) return;
            string value = null;
            if (t.GetComponent<TMP_InputField>() is TMP_InputField input) value = $"[input] \"{input.text}\"";
            else if (t.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown) value = $"[dropdown] {(dropdown.options.Count > dropdown.value ? dropdown.options[dropdown.value].text : "")}";
            else if (t.GetComponent<Slider>() is Slider slider) value = $"[slider] {slider.value:0.##}";
            else if (t.GetComponent<Toggle>() is Toggle toggle) value = $"[toggle] {(toggle.isOn ? "on" : "off")}";
            else if (t.GetComponent<Button>() is Button button) value = button.interactable ? "[button]" : "[button, disabled]";
            else if (t.GetComponent<TMP_Text>() is TMP_Text label && !string.IsNullOrEmpty(label.text)) value = $"\"{label.text}\"";
            else if (t.GetComponent<RawImage>() is RawImage image && image.texture != null) value = $"[image {image.texture.width}x{image.texture.height}]";
            else if (t.GetComponent<AudioSource>() is AudioSource audio && audio.isPlaying) value = $"[audio] {audio.clip?.name} at {audio.volume:0.##}";
            else if (t.GetComponent<ParticleSystem>() is ParticleSystem particles)
                value = $"[particles {(particles.emission.enabled ? $"{particles.emission.rateOverTime.constant:0.##} a second" : "off")}] {particles.main.startColor.color}";
            else if (t.GetComponent<PostProcessVolume>()?.profile.settings.OfType<ColorGrading>().FirstOrDefault() is ColorGrading grading)
                value = "[colour grading" + string.Concat(typeof(ColorGrading).GetFields().Where(f => f.GetValue(grading) is FloatParameter p && p.overrideState)
                    .Select(f => $" {f.Name.Replace("mixer", "")} {((FloatParameter)f.GetValue(grading)).value:0.##}")) + "]";
            else if (t.parent == null && !(t is RectTransform) && t.tag != "Untagged") value = $"[{t.tag} at {t.position}]";
            if (value != null) text.AppendLine($"{PathOf(t)}: {value}");
            foreach (Transform child in t) Describe(child, text);
        }
    }
}
