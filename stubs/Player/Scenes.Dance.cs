// Scene data of the dance part (what the editor would have saved): the lobby's coach lines, its coach
// item prefab (a toggle with its coach images) and its song tag sprites; the dance view's score
// slider and star animators; the recap's score step and its stars.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;

namespace PlayerHost
{
    public static partial class Scenes
    {
        static partial void DanceData(GameObject core, GameObject canvas, List<Component> components)
        {
            LobbyView lobby = canvas.GetComponentInChildren<LobbyView>(true);
            // The ghost toggle plays its on/off state through its own animator.
            lobby.transform.Find("_neverDanceAloneObj").gameObject.AddComponent<Animator>();
            SceneData.Set(lobby, "_lines", new[] { Child(lobby.gameObject, "Line0"), Child(lobby.gameObject, "Line1") });
            SceneData.Set(lobby, "_songSprite", new[] { SceneData.BlankSprite("Free"), SceneData.BlankSprite("ComPremium") });
            GameObject coach = SceneData.Prefab(lobby, "_coachItemPrefab", typeof(Toggle), typeof(Canvas), typeof(Animator));
            SceneData.DefaultParts(coach.GetComponent<Toggle>());
            CoachInSelection coachItem = coach.AddComponent<CoachInSelection>();
            coachItem.coachImage = Child(coach, "coachImage").AddComponent<RawImage>();
            coachItem.coachImage.texture = new Texture2D(4, 4) { name = "coach" };
            coachItem.coachImageBis = Child(coach, "coachImageBis").AddComponent<RawImage>();
            components.Add(coachItem);

            // The dance view's score slider fills with the player's colour; its raceline stars play their own animations.
            DanceView dance = canvas.GetComponentInChildren<DanceView>(true);
            Slider slider = Child(dance.gameObject, "_sliderScore").AddComponent<Slider>();
            SceneData.DefaultParts(slider);
            slider.fillRect.gameObject.AddComponent<Image>();
            SceneData.Set(dance, "_sliderScore", slider);
            foreach (RacelineStar star in dance.GetComponentsInChildren<RacelineStar>(true))
            {
                if (star.GetComponent<Animator>() == null) { star.gameObject.AddComponent<Animator>(); }
            }

            RecapScoreView recap = canvas.GetComponentInChildren<RecapScoreView>(true);
            GameObject scoreObject = Child(recap.gameObject, "_scoreStepScript");
            scoreObject.AddComponent<Animator>();
            ScoreStep score = scoreObject.AddComponent<ScoreStep>();
            SceneData.Set(recap, "_scoreStepScript", score);
            components.Add(score);
            List<Animator> stars = new List<Animator>();
            for (int i = 1; i <= GameRule.GetMaxStar(); i++) { stars.Add(Child(scoreObject, "Star" + i).AddComponent<Animator>()); }
            SceneData.Set(score, "_stars", stars.ToArray());
        }
    }
}
