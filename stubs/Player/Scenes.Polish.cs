// Scene data of the sounds, the localized labels, the gradient texts, Home's loading animator and the
// coin curves: what the editor would have saved for them in scene "Main".
using System;
using System.Collections.Generic;
using System.Linq;
using Localization;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using WelsaRix;

namespace PlayerHost
{
    public static partial class Scenes
    {
        /// <summary>The sounds that have several clips and the mode they play them in; every other sound has one clip.</summary>
        private static readonly Dictionary<SoundIDEnum, AudioManagerScript.PlayMode> s_soundModes = new Dictionary<SoundIDEnum, AudioManagerScript.PlayMode>
        {
            { SoundIDEnum.KeyboardType, AudioManagerScript.PlayMode.Random },
            { SoundIDEnum.CrowdsWow, AudioManagerScript.PlayMode.Shuffle },
            { SoundIDEnum.RecapScoreIncrement, AudioManagerScript.PlayMode.Sequence },
        };

        /// <summary>The sounds registered without a clip: unchecking a box is silent, Vibrate only vibrates.</summary>
        private static readonly SoundIDEnum[] s_silentSounds = { SoundIDEnum.Checkbox_Off, SoundIDEnum.Vibrate };

        static partial void PolishData(GameObject core, GameObject canvas, List<Component> components)
        {
            // Sounds: one AudioClipScript per sound id under the audio manager, its clips blank and
            // named after the id (KeyboardType_1, ... when it has several).
            GameObject audio = core.transform.Find("AudioManagerScript").gameObject;
            audio.GetComponent<AudioManagerScript>().audioMixer = new AudioMixer { name = "AudioMixer" };
            audio.AddComponent<AudioSource>();
            audio.AddComponent<AudioSource>();
            audio.AddComponent<SoundManagerComponent>();
            foreach (SoundIDEnum id in Enum.GetValues(typeof(SoundIDEnum)).Cast<SoundIDEnum>().Where(s => s != SoundIDEnum.None))
            {
                AudioClipScript sound = Child(audio, id.ToString()).AddComponent<AudioClipScript>();
                sound.soundEnumID = id;
                sound.audioBus = AudioManagerScript.AudioBUSEnum.UI;
                sound.vibrate = id == SoundIDEnum.Vibrate;
                sound.playMode = s_soundModes.TryGetValue(id, out AudioManagerScript.PlayMode mode) ? mode : AudioManagerScript.PlayMode.First;
                int clips = s_silentSounds.Contains(id) ? 0 : s_soundModes.ContainsKey(id) ? 3 : 1;
                sound.audioClipList = Enumerable.Range(1, clips).Select(i => AudioClip.Create(clips == 1 ? id.ToString() : id + "_" + i, 44100, 1, 44100, false)).ToList();
            }

            // Localized labels of Home and of the terms popup (ids in Resources/Localization).
            HomeView homeView = canvas.GetComponentInChildren<HomeView>(true);
            SceneData.Fill(homeView);
            LocalizedLabel(homeView._playButton.gameObject, "Label", 4201, true);
            TermsAndPolicyPopUp terms = canvas.GetComponentInChildren<TermsAndPolicyPopUp>(true);
            SceneData.Fill(terms);
            LocalizedLabel(terms.gameObject, "Title", -1, false).gameObject.AddComponent<LocIdPerPlatform>().locIdAndroid = 4202;
            LocalizedLabel(terms.transform.Find("_iAcceptButton").gameObject, "Label", 4203, true);

            // Home's song count: a text with a vertical gradient from the colour palette.
            ColorToolManager colors = core.GetComponentInChildren<ColorToolManager>();
            colors.ColorObjectList.Add(new ColorObject { name = "SongCount", gradiantID = default(GradiantColorType), topColor = new Color32(255, 214, 0, 255), bottomColor = new Color32(255, 96, 0, 255) });
            HomeLoading loading = homeView.GetComponentInChildren<HomeLoading>(true);
            // Its "Loading" animator shows the loading feedback while the server's data load; once
            // loaded, its looping clip's event asks for the song count's climb (which runs once).
            Child(loading.gameObject, "LoadingFeedback").AddComponent<Image>().sprite = SceneData.BlankSprite("Loading");
            AnimatorState loaded = State("Loading", null, new[] { "LoadingFeedback" }, Event("TweenSongCount", 0.5f));
            loaded.name = "Loaded";
            loaded.value = false;
            loaded.motion.length = 1f;
            loaded.motion.wrapMode = WrapMode.Loop;
            loading.gameObject.AddComponent<Animator>().runtimeAnimatorController.states = new[] { State("Loading", new[] { "LoadingFeedback" }, null), loaded };
            GameObject count = Child(loading.gameObject, "_allSongText");
            loading._allSongText = count.AddComponent<Text>();
            loading._allSongText.fontSize = 60;
            count.AddComponent<VerticalGradientText>();

            // The coin curves: coins fly from the header's coin counter along a curved path.
            Path(canvas, "HeaderView/CoinGainContainer").transform.position = new Vector3(900f, 1800f, 0f);
            SceneData.Set(canvas.GetComponentInChildren<LobbyView>(true), "_startButton", Path(canvas, "LobbyView/_startButton/BtnCont/Background").transform.parent.parent.gameObject.AddComponent<Button>());
            foreach (ParticulesCurve curve in core.GetComponentsInChildren<ParticulesCurve>(true))
            {
                curve.values = new[]
                {
                    new ParticulesCurve.ParticulesCurveValues
                    {
                        sizeOverLifeTime = AnimationCurve.Linear(0f, 1f, 1f, 0.5f),
                        startAngle = 45f, endAngle = -45f, noiseStartSmooth = 0.2f, noiseEndSmooth = 0.2f,
                        duration = 1f, rate = 10f, time = 1f, bezierCurveNoise = 20f,
                    },
                };
            }
        }

        /// <summary>A text child showing the given localization id (or none: -1), set up before it first shows.</summary>
        private static LocalizedText LocalizedLabel(GameObject parent, string name, int locId, bool upperCase)
        {
            GameObject go = Child(parent, name);
            go.SetActive(false);
            go.AddComponent<Text>();
            LocalizedText label = go.AddComponent<LocalizedText>();
            SceneData.Set(label, "_locId", locId);
            SceneData.Set(label, "_upperCase", upperCase);
            go.SetActive(true);
            return label;
        }
    }
}
