/*
 * Lists the player's most recent dances. LatestDanceItem fills one row with date, title, ranking
 * and formatted score. On each enable the card creates one row per saved entry under the
 * container, and on disable it destroys every row so the next enable starts from an empty
 * container.
 */
using WelsaRix;
using NowUtils;
using UnityEngine;
using UnityEngine.UI;

public class LatestDanceItem : MonoBehaviour
{
    public Text date;
    public Text songTitle;
    public Localization.LocalizedText ranking;
    public Text score;

    public void SetValues(string dateText, string songTitleText, int rankingValue, int scoreValue)
    {
        date.text = dateText;
        songTitle.text = songTitleText;
        if (ranking != null)
        {
            // A ranking of 0 or below shows an empty label, e.g. 3 shows "3" and 0 shows nothing.
            ranking.SetText(rankingValue > 0 ? rankingValue.ToString() : string.Empty);
        }
        score.text = Utils.StringProcessor.FormatScore(scoreValue);
    }
}

public class LatestDancesDancerCard : DancerCard
{
    public LatestDanceItem prefabLatestDance;
    public GameObject containerPrefabLatestDance;

    public override void DancerCardLoadDatas()
    {
        var instance = DatasManager.Instance;
        var data = instance.playerSaveJson.lastDancesPlayed;

        // Rows are added in the saved list's order, so the container shows entries in that same
        // order.
        for (int i = 0; i < data.Count; i++)
        {
            var item = Instantiate(prefabLatestDance);
            
            BasicFunc.SetParent(item.gameObject, containerPrefabLatestDance);

            LastDancePlayed lastData = data[i];
            item.SetValues(lastData.date, lastData.songTitle, lastData.ranking, lastData.score);
        }
    }

    /// <summary>
    /// Clears every row so that re-enabling doesn't stack a second copy of the list. Destroy takes
    /// effect at the end of the frame, so childCount and the child indices stay stable while this
    /// loop runs.
    /// </summary>
    public void OnDisable()
    {
        for (int i = 0; i < containerPrefabLatestDance.transform.childCount; i++)
        {
            Destroy(containerPrefabLatestDance.transform.GetChild(i).gameObject);
        }
    }
}
