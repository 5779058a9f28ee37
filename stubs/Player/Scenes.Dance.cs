// Scene data of the dance part (what the editor would have saved): the lobby's master and slave
// states, its coach lines, its coach item prefab (a toggle with its coach images) and its song tag sprites; the dance view's score
// slider and star animators; the recap's steps (header, score with its stars, level bar, reward),
// each played by its animator, whose states show its parts and whose clips' events move it on, and
// the container of its replay and continue buttons.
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
            // The song card's states show the master's part (the start button, its price and the
            // song's tag) or the sentence that names the master, and hide the other.
            string[] masterPart = { "_startButton", "_pppPriceText", "_songTagObject" };
            lobby.GetComponent<Animator>().runtimeAnimatorController.states = new[]
            {
                State("Master", masterPart, new[] { "_slaveMasterRoomTxt" }), State("Slave", new[] { "_slaveMasterRoomTxt" }, masterPart),
            };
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

            // The recap's steps: "Show" shows a step's parts and its clip's events go on with the
            // step (the next step starts from the step's end), "Reset" hides them again.
            RecapScoreView recap = canvas.GetComponentInChildren<RecapScoreView>(true);
            GameObject headerObject = Child(recap.gameObject, "_headerStepScript");
            Animator headerAnimator = headerObject.AddComponent<Animator>();
            headerAnimator.runtimeAnimatorController.states = new[] { State("Show", new[] { "_text" }, null, Event("OnComplete", 0.5f)), State("Reset", null, new[] { "_text" }) };
            HeaderStep header = headerObject.AddComponent<HeaderStep>();
            header.animator = headerAnimator;
            SceneData.Set(header, "_text", Label(headerObject, "_text"));
            SceneData.Set(recap, "_headerStepScript", header);
            components.Add(header);

            GameObject scoreObject = Child(recap.gameObject, "_scoreStepScript");
            Animator scoreAnimator = scoreObject.AddComponent<Animator>();
            scoreAnimator.runtimeAnimatorController.states = new[]
            {
                State("Show", new[] { "_playerScore" }, null, Event("_ShiftText", 0.2f), Event("StartStep", 0.3f)),
                State("Reset", null, new[] { "_playerScore" }),
            };
            ScoreStep score = scoreObject.AddComponent<ScoreStep>();
            score.animator = scoreAnimator;
            SceneData.Set(recap, "_scoreStepScript", score);
            components.Add(score);
            SceneData.Set(score, "_playerScore", Child(scoreObject, "_playerScore").AddComponent<Text>());
            List<Animator> stars = new List<Animator>();
            for (int i = 1; i <= GameRule.GetMaxStar(); i++)
            {
                GameObject star = Child(scoreObject, "Star" + i);
                star.AddComponent<Image>().sprite = SceneData.BlankSprite("Star");
                stars.Add(star.AddComponent<Animator>());
            }
            SceneData.Set(score, "_stars", stars.ToArray());
            // A new high score plays its effect when shown; the effect's end lets the score step end.
            GameObject hiScore = Child(scoreObject, "_hiScoreObject");
            hiScore.SetActive(false);
            hiScore.AddComponent<Text>();
            Child(hiScore, "Badge").AddComponent<Image>().sprite = SceneData.BlankSprite("HiScore");
            AnimatorState hiScoreEffect = State(null, null, null, Event("_OnComplete", 1f));
            hiScoreEffect.name = "HiScoreFX";
            hiScore.AddComponent<Animator>().runtimeAnimatorController.states = new[] { hiScoreEffect };
            hiScore.AddComponent<HiScoreFXScript>()._scoreStep = score;
            SceneData.Set(score, "_hiScoreObject", hiScore.transform);

            // The level bar: its "LevelUp" state raises the level shown, then goes on with the next fill.
            GameObject levelObject = Child(recap.gameObject, "_levelStepScript");
            Animator levelAnimator = levelObject.AddComponent<Animator>();
            levelAnimator.runtimeAnimatorController.states = new[]
            {
                State("Show", new[] { "levelObjectAnimator" }, null, Event("OnAppearDone", 0.4f)),
                State("LevelUp", null, null, Event("_LevelUp", 0.2f), Event("OnAppearDone", 0.4f)),
                State("Reset", null, new[] { "levelObjectAnimator" }),
            };
            LevelStep level = levelObject.AddComponent<LevelStep>();
            level.animator = levelAnimator;
            GameObject bar = Child(levelObject, "levelObjectAnimator");
            level.levelObjectAnimator = bar.AddComponent<Animator>();
            SceneData.Set(level, "_levelValue", Child(bar, "_levelValue").AddComponent<Text>());
            Image fill = Child(bar, "_levelProgressionImage").AddComponent<Image>();
            fill.sprite = SceneData.BlankSprite("LevelBar");
            fill.type = Image.Type.Filled;
            SceneData.Set(level, "_levelProgressionImage", fill);
            SceneData.Set(recap, "_levelStepScript", level);
            components.Add(level);

            // The reward: the song's avatar, won (shown locked, then unlocked), already owned, or locked.
            GameObject rewardObject = Child(recap.gameObject, "_rewardStepScript");
            Animator rewardAnimator = rewardObject.AddComponent<Animator>();
            rewardAnimator.runtimeAnimatorController.states = new[]
            {
                State("AvatarGaining", null, null, Event("_SetupAvatartWidget", 0.8f, "Unlock"), Event("_GoToNextStep", 1.5f)),
                State("AvatarGained", null, null, Event("_GoToNextStep", 0.5f)),
                State("AvatarLocked", null, null, Event("_GoToNextStep", 0.5f)),
            };
            RewardStep reward = rewardObject.AddComponent<RewardStep>();
            reward.animator = rewardAnimator;
            GameObject avatarObject = Child(rewardObject, "avatarObjectAnimator");
            reward.avatarObjectAnimator = avatarObject.AddComponent<Animator>();
            string[] avatar = { "Avatar" }, locked = { "Locked" };
            reward.avatarObjectAnimator.runtimeAnimatorController.states = new[]
            {
                State("AvatarGaining", locked, avatar), State("Unlock", avatar, locked), State("AvatarGained", avatar, locked),
                State("AvatarLocked", locked, avatar), State("Reset", null, new[] { "Avatar", "Locked" }),
            };
            GameObject avatarImage = Child(avatarObject, "Avatar");
            avatarImage.SetActive(false);
            avatarImage.AddComponent<RawImage>();
            SceneData.Set(avatarImage.AddComponent<GetAvatarSongOrPlayer>(), "_songAvatar", true);
            GameObject lockImage = Child(avatarObject, "Locked");
            lockImage.SetActive(false);
            lockImage.AddComponent<Image>().sprite = SceneData.BlankSprite("AvatarLocked");
            SceneData.Set(recap, "_rewardStepScript", reward);
            components.Add(reward);

            // The replay and continue buttons come back when the steps are done.
            GameObject buttons = Child(recap.gameObject, "_buttonsContainer");
            string[] both = { "_replayBtn", "_continueBtn" };
            buttons.AddComponent<Animator>().runtimeAnimatorController.states = new[] { State("Show", both, null), State("Reset", null, both) };
            SceneData.Set(recap, "_buttonsContainer", buttons);
            SceneData.Set(recap, "_replayBtn", Child(buttons, "_replayBtn").AddComponent<Button>());
            SceneData.Set(recap, "_continueBtn", Child(buttons, "_continueBtn").AddComponent<Button>());
        }
    }
}
