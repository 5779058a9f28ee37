/*
 * Converts a move's number, rating and added score to and from LitJson data; GameEndScoreInfo
 * holds two end-of-game score totals.
 */
using UnityEngine;
using LitJson;
public class MoveInfo: DataObject
{
	public int moveNumber, rating, addScore;
	
	public JsonData ToJson()
	{
		JsonData data = new JsonData();
		data["moveNr"] = moveNumber;
		// The rating is stored as text through BasicFunc; ByJson reverses it with
		// GetRatingByString, so the two mappings must agree.
		data["rating"] = BasicFunc.GetRatingString(rating);
		data["score"] = addScore;
		return data;
	}

	public static MoveInfo ByJson(JsonData data)
	{
		MoveInfo info	= new MoveInfo();
		// Values pass through ToString and int.Parse, so a non-numeric entry throws
		// FormatException.
		info.addScore	= int.Parse(data["score"].ToString());
		info.moveNumber	= int.Parse(data["moveNr"].ToString());
		info.rating		= BasicFunc.GetRatingByString(data["rating"].ToString());
		return info;
	}
}

public class GameEndScoreInfo: DataObject
{
	public int totalScore;
	public int finalScore;
	
	public GameEndScoreInfo()
	{
	}
	
	public GameEndScoreInfo(int totalScore, int finalScore)
	{
		this.totalScore = totalScore;
		this.finalScore = finalScore;
	}
	
}
