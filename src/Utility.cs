/*
 * Checks strings against regular expressions, and the URL check is built on the general matcher;
 * null or whitespace-only input returns false before any regex is built.
 */
using System;
using System.Text.RegularExpressions;
using Object=UnityEngine.Object;

/*************
 *  游戏通用函数类
 * ***********/
public class Utility
{
    public static bool CheckIsUrlFormat(string strValue)
    {
        // The pattern has no anchors, so a match anywhere inside the string counts.
        return CheckIsFormat(@"(http://)?([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?", strValue);
    }

    public static bool CheckIsFormat(string strRegex, string strValue)
    {
        if (strValue != null && strValue.Trim() != string.Empty)
        {
            Regex re = new Regex(strRegex);

            return re.IsMatch(strValue);
        }

        return false;
    }
}
