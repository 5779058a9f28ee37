/*
 * Records each finished dance in the player's saved history of recent dances. SaveScoreAtEndSong
 * builds an entry stamped with a localized short date and puts it at the front of the saved list.
 * It then trims the list and asks the data manager to persist the player save.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using WelsaRix;
using Localization;


[Serializable]
public class LastDancePlayed {
    public int     id;
    public string  date;
    public int     ranking;
    public string  songTitle;
    public int     score;
}


public class LastDancePlayerData : Manager {

    /// <summary>
    /// Number of leading characters kept from the localized day name in the card date.
    /// </summary>
    const int numberCharDelimitedDay = 3;

    public static LastDancePlayerData Instance {
        get { return s_instance; }
    }

    private static LastDancePlayerData s_instance;

    /// <summary>
    /// The first instance to run Init becomes the shared instance; later calls leave it unchanged.
    /// </summary>
    public override void Init() {
        if (s_instance != null) {
            return;
        }

        s_instance = this;
    }

    public void SaveScoreAtEndSong(int id, int ranking ,string songTitle, int score)
    {
        this.WriteIntoJSONLastDance(id, ranking, songTitle, score);
    }


    public void WriteIntoJSONLastDance(int id, int ranking, string songTitle, int score)
    {
        List<LastDancePlayed> lastDanceList = DatasManager.Instance.playerSaveJson.lastDancesPlayed;
        LastDancePlayed theLastDancePlayed = new LastDancePlayed();
        theLastDancePlayed.id = id;
        theLastDancePlayed.ranking = ranking;
        theLastDancePlayed.songTitle = songTitle;
        theLastDancePlayed.score = score;
        theLastDancePlayed.date = this.ParsingDateForCard();

        // The newest entry goes first. Trimming one entry when the count reaches six keeps the
        // five most recent, as long as the saved list held at most five before this call.
        lastDanceList.Insert(0, theLastDancePlayed);
        if (lastDanceList.Count == 6)
        {
            lastDanceList.RemoveAt(lastDanceList.Count -1);
        }
        DatasManager.Instance.playerSaveJson.lastDancesPlayed = lastDanceList;
        DatasManager.Instance.SavePlayerInfo();
    }

    private string ParsingDateForCard()
    {

        CultureInfo cultureInfo = LocalizationManager.Instance.GetCurrentCulture();

        DateTime theDay = DateTime.Now;

        string dayName = cultureInfo.DateTimeFormat.GetDayName(theDay.DayOfWeek);
        int day = theDay.Day;
        int hour = theDay.Hour;
        int minute = theDay.Minute;
        string monthName = cultureInfo.DateTimeFormat.GetMonthName(theDay.Month);

        // The card text is the first three letters of the day name, the day number, the full month
        // name and the time. The hour is unpadded and the minute is padded to two digits, so 9 h 5
        // min reads "9:05".
        string dayMonthOfDay = dayName.Substring(0, LastDancePlayerData.numberCharDelimitedDay) + " " + day + " " + monthName + " " + hour + ":" + minute.ToString("00");
        return dayMonthOfDay;
    }

    
}
