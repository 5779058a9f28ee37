// Helpers for the sounds, localization, frame-rate and effects tests.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;

namespace Game.Tests
{
    public sealed partial class AppHarness
    {
        /// <summary>The clips the phone played from the given mark on (a mark is AudioSource.Played.Count).</summary>
        public static List<string> SoundsSince(int mark) { return AudioSource.Played.Skip(mark).ToList(); }

        /// <summary>Plays the sound the given number of times through the app's audio manager; returns the clips heard.</summary>
        public static List<string> Play(SoundIDEnum id, int times)
        {
            int mark = AudioSource.Played.Count;
            for (int i = 0; i < times; i++) { AudioManagerScript.Instance.Play(id); }
            return SoundsSince(mark);
        }

        /// <summary>The graphic's mesh as the engine builds it (its effects applied): each vertex's height and colour.</summary>
        public static List<KeyValuePair<float, Color32>> MeshColours(Graphic graphic)
        {
            VertexHelper mesh = graphic.BuildMesh();
            List<KeyValuePair<float, Color32>> result = new List<KeyValuePair<float, Color32>>();
            UIVertex v = new UIVertex();
            for (int i = 0; i < mesh.currentVertCount; i++)
            {
                mesh.PopulateUIVertex(ref v, i);
                result.Add(new KeyValuePair<float, Color32>(v.position.y, v.color));
            }
            return result;
        }
    }
}
