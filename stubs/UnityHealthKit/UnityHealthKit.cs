// Stand-in for the phone's health store plug-in (UnityHealthKit): no health service here; it keeps
// the activities it is given (start date, calories, recorded activity) in a list that tests read.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class UnityHealthKit
{
    public class Activity
    {
        public DateTime Start;
        public DateTime End;
        public int Calories;
    }

    private static DateTime s_startDate;
    private static int s_calories;

    public static readonly List<Activity> Activities = new List<Activity>();

    public static void SetStartDate()
    {
        s_startDate = DateTime.Now;
        s_calories = 0;
    }

    public static void SetCurrentCalories(int calories)
    {
        s_calories = calories;
    }

    public static void AddActivity()
    {
        Activities.Add(new Activity { Start = s_startDate, End = DateTime.Now, Calories = s_calories });
        Debug.Log("UnityHealthKit: activity of " + s_calories + " kcal recorded");
    }
}
