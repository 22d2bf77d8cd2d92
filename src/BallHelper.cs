/*
 * Holds the ball catalogue in three static lists and tracks which balls the player owns. The
 * remote new-pricing flag picks the set in use: ballListNewPrice alone, or ballList followed by
 * eggList. Ownership lives in each BallData's isActive flag and is stored in PlayerPrefs under a
 * key built from the prefix and the ball id. initialize must run before getUnpurchasedBalls gives
 * meaningful results, because it is what loads the flags from PlayerPrefs. ballListNewPrice holds
 * its own BallData objects, so flags on its entries and on ballList or eggList entries with the
 * same id are set separately.
 */
using System.Collections.Generic;
using UnityEngine;
using QuaroNor;
using System;

public class BallHelper
{
    public const int DEFAULT_BALL_ID = 0;

    private const string PREFS_KEY_BALL_ISACTIVE = "prefs_ball_isactive_";
    private const string PREFS_KEY_CURRENT_BALL_ID = "prefs_current_ball";

    /// <summary>
    /// Arguments are id, display name, icon name, diamond price, prefab name and rarity class. Ids
    /// are not in list order (23 sits between 11 and 12), and swapDefaultBall relies on index 0
    /// being the default id.
    /// </summary>
    public static List<BallData> ballList = new List<BallData>(){
        new BallData(00, "Grey Ball",	"grey_ball",	0,		"grey_ball"),
        new BallData(01, "The Earth",	"earth",		30,		"earth", 2),
        new BallData(02, "Green Ball",	"green_ball",	0,		"green_ball", 3),
        new BallData(03, "Candy Ball",	"candy",		40,		"candy"),
        new BallData(04, "Red Twisted",	"twist_red",	50,		"twist_red"),
        new BallData(05, "Green Maze",	"maze_green",	50,		"maze_green", 2),
        new BallData(06, "Yellow Maze",	"maze_yellow",	0,		"maze_yellow", 1),
        new BallData(07, "Green Star",	"green_star",	50,		"green_star", 2),
        new BallData(08, "Baseball",	"baseball",		75,		"baseball", 3),
        new BallData(09, "Basketball",	"basketball",	75,		"basketball", 3),
        new BallData(10, "Tenis Ball",	"tenis_ball",	75,		"tenis_ball", 2),
        new BallData(11, "Pool Ball 15 ", "pool_15",	0,		"pool_15", 2),
        new BallData(23, "Red Line", "default",		    75,		"default"),
        new BallData(12, "Love Face",	"face_loved",	100,	"face_loved", 2),
        new BallData(13, "Smile Face",	"face_smile",	100,	"face_smile", 3),
        new BallData(14, "Vietnam",		"flag_vi",		0,		"flag_vi"),
        new BallData(15, "Watermelon",	"watermelon",	100,	"watermelon", 1),
        new BallData(16, "Blue Ball 1", "blue_ball_1",	125,	"blue_ball_1", 1),
        new BallData(17, "Blue Ball 2", "blue_ball_2",	125,	"blue_ball_2"),
        new BallData(18, "Blue Rock",	"rock_blue",	125,	"rock_blue", 1),
        new BallData(19, "Brown Rock",	"rock_brown",	125,	"rock_brown", 3),
        new BallData(20, "Fired Rock",	"rock_fire",	150,	"rock_fire", 2),
        new BallData(21, "Green Rock",	"rock_green",	150,	"rock_green", 3),
        new BallData(22, "Lava Ball",	"lava_ball",	150,	"lava_ball", 1)
    };

    /// <summary>
    /// Separate objects with different prices, with the egg ids 104 to 113 mixed in among the
    /// regular balls.
    /// </summary>
    public static List<BallData> ballListNewPrice = new List<BallData>(){
        new BallData(00, "Grey Ball",	"grey_ball",	0,		"grey_ball"),
        new BallData(01, "The Earth",	"earth",		50,		"earth", 2),
        new BallData(03, "Candy Ball",	"candy",		0,		"candy"),
        new BallData(18, "Blue Rock",	"rock_blue",	50,		"rock_blue", 1),
        new BallData(12, "Love Face",	"face_loved",	40,		"face_loved", 2),
        new BallData(09, "Basketball",	"basketball",	40,		"basketball", 3),
        new BallData(04, "Red Twisted",	"twist_red",	0,		"twist_red"),
        new BallData(05, "Green Maze",	"maze_green",	30,		"maze_green", 2),
        new BallData(13, "Smile Face",	"face_smile",	50,		"face_smile", 3),
        new BallData(07, "Green Star",	"green_star",	30,		"green_star", 2),
        new BallData(113, "Easter Ball 13",	"Easter49",0,	"easter_13", 0),
        new BallData(22, "Lava Ball",	"lava_ball",	50,		"lava_ball", 1),
        new BallData(15, "Watermelon",	"watermelon",	50,		"watermelon", 1),
        new BallData(107, "Easter Ball 7",	"Easter41",	30,	"easter_7", 3),
        new BallData(08, "Baseball",	"baseball",		40,		"baseball", 3),
        new BallData(104, "Easter Ball 4",	"Easter37",	30,	"easter_4", 3),
        new BallData(105, "Easter Ball 5",	"Easter38",	30,	"easter_5", 3),
        new BallData(17, "Blue Ball 2", "blue_ball_2",	0,		"blue_ball_2"),
        new BallData(20, "Fired Rock",	"rock_fire",	50,		"rock_fire", 2),
        new BallData(21, "Green Rock",	"rock_green",	40,		"rock_green", 3),
        new BallData(16, "Blue Ball 1", "blue_ball_1",	40,		"blue_ball_1", 1),
        new BallData(112, "Easter Ball 12",	"Easter47",	30,	"easter_12", 2),
        new BallData(108, "Easter Ball 8",	"Easter42",	30,	"easter_8", 1),
        new BallData(23, "Red Line", "default",		    0,		"default"),
        new BallData(10, "Tenis Ball",	"tenis_ball",	40,		"tenis_ball", 2),
        new BallData(111, "Easter Ball 11",	"Easter45",	30,	"easter_11", 1),
        new BallData(106, "Easter Ball 6",	"Easter40",	30,	"easter_6", 1),
        new BallData(19, "Brown Rock",	"rock_brown",	50,		"rock_brown", 3),
        new BallData(110, "Easter Ball 10",	"Easter44",	30,	"easter_10", 2), 
        new BallData(02, "Green Ball",	"green_ball",	40,		"green_ball", 3),
        new BallData(06, "Yellow Maze",	"maze_yellow",	50,		"maze_yellow", 1),
        new BallData(11, "Pool Ball 15 ", "pool_15",	30,		"pool_15", 2),
        new BallData(14, "Vietnam",		"flag_vi",		0,		"flag_vi"),
        new BallData(109, "Easter Ball 9",	"Easter43",	50,	"easter_9", 1)
    };

    /// <summary>
    /// Appended after ballList only in old-pricing mode; getBallById also searches it.
    /// </summary>
    public static List<BallData> eggList = new List<BallData>()
    {
        new BallData(104, "Easter Ball 4",	"Easter37",	50,	"easter_4", 3),
        new BallData(105, "Easter Ball 5",	"Easter38",	50,	"easter_5", 3),
        new BallData(106, "Easter Ball 6",	"Easter40",	50,	"easter_6", 1),
        new BallData(107, "Easter Ball 7",	"Easter41",	50,	"easter_7", 3),
        new BallData(108, "Easter Ball 8",	"Easter42",	50,	"easter_8", 1),
        new BallData(109, "Easter Ball 9",	"Easter43",	0,	"easter_9", 1),
        new BallData(110, "Easter Ball 10",	"Easter44",	50,	"easter_10", 2),
        new BallData(111, "Easter Ball 11",	"Easter45",	50,	"easter_11", 1),
        new BallData(112, "Easter Ball 12",	"Easter47",	50,	"easter_12", 2),
        new BallData(113, "Easter Ball 13",	"Easter49",	50,	"easter_13", 0)
    };

    /// <summary>
    /// In new-pricing mode this returns the shared static list itself, so changes to the returned
    /// list change the catalogue. Otherwise it builds a new list on each call, but the entries are
    /// still the same shared objects.
    /// </summary>
    public static List<BallData> getListBallData()
    {
        if (RemoteConfig.getInstance().getConfigNewPricing())
            return ballListNewPrice;

        var returnList = new List<BallData>();
        returnList.AddRange(ballList);
        returnList.AddRange(eggList);
        return returnList;
    }

    /// <summary>
    /// Only the appearance fields are copied. id, price, isActive and class stay with the target
    /// slot.
    /// </summary>
    private static void copyBall(BallData source, BallData target)
    {
        target.ballName = source.ballName;
        target.iconName = source.iconName;
        target.prefabName = source.prefabName;
    }

    /// <summary>
    /// Swaps the chosen ball's name, icon and prefab with those in index 0 of ballList and of
    /// ballListNewPrice, while ids, prices and owned flags stay where they were. Example:
    /// swapDefaultBall(3) gives slot 0 the Candy Ball look, and the id-3 entry gets the look slot 0
    /// had before. eggList entries are never swapped.
    /// </summary>
    public static void swapDefaultBall(int ballId)
    {
        if (ballId == DEFAULT_BALL_ID) return;

        // The backup copy is needed because slot 0 is overwritten before its old look is written
        // into the chosen entry.
        var backupDefaultBall = new BallData(DEFAULT_BALL_ID, string.Empty, string.Empty, 0, string.Empty);
        copyBall(ballList[0], backupDefaultBall);

        foreach (var ball in ballList)
        {
            if (ballId.Equals(ball.id))
            {
                copyBall(ball, ballList[0]);
                copyBall(backupDefaultBall, ball);
            }
        }

        // The same backup object is refilled from the new-price list before its own pass.
        copyBall(ballListNewPrice[0], backupDefaultBall);
        foreach (var ball in ballListNewPrice)
        {
            if (ballId.Equals(ball.id))
            {
                copyBall(ball, ballListNewPrice[0]);
                copyBall(backupDefaultBall, ball);
            }
        }
    }


    /// <summary>
    /// Only sets flags to true and never clears them. The default id counts as owned even without a
    /// stored pref.
    /// </summary>
    private static void checkActiveBallForList(List<BallData> list)
    {
        foreach (BallData b in list)
        {
            if (b.id == DEFAULT_BALL_ID || PlayerPrefs.GetInt(getBallPrefKey(b.id), 0) == 1)
            {
                b.isActive = true;
            }
        }
    }

    /// <summary>
    /// Only the lists for the current pricing mode load their flags; entries in the other lists
    /// keep whatever flags they already had.
    /// </summary>
    public static void initialize()
    {
        if (RemoteConfig.getInstance().getConfigNewPricing())
        {
            checkActiveBallForList(ballListNewPrice);
        } else
        {
            checkActiveBallForList(ballList);
            checkActiveBallForList(eggList);
        }
    }

    /// <summary>
    /// When every ball is owned, this returns the whole catalogue list rather than an empty one.
    /// That is the shared static list itself, and in old-pricing mode it is ballList without the
    /// eggs.
    /// </summary>
    public static List<BallData> getUnpurchasedBalls()
    {
        List<BallData> unpurchasedBallList = new List<BallData>();

        if (RemoteConfig.getInstance().getConfigNewPricing())
        {
            // check balls list isn't actived
            foreach (BallData ball in ballListNewPrice)
            {
                if (!ball.isActive)
                    unpurchasedBallList.Add(ball);
            }

            // if it has no ball
            if (unpurchasedBallList.Count == 0)
                unpurchasedBallList = ballListNewPrice;
        }
        else
        {
            // check balls list isn't actived
            foreach (BallData ball in ballList)
            {
                if (!ball.isActive)
                    unpurchasedBallList.Add(ball);
            }
                
            // check eggs list isn't actived
            foreach (BallData ball in eggList)
            {
                if (!ball.isActive)
                    unpurchasedBallList.Add(ball);
            }

            // if it has no ball
            if (unpurchasedBallList.Count == 0)
                unpurchasedBallList = ballList;
        }

        return unpurchasedBallList;
    }

    /// <summary>
    /// Example: id 12 gives the prefix followed by "12".
    /// </summary>
    private static string getBallPrefKey(int id)
    {
        return (PREFS_KEY_BALL_ISACTIVE + id);
    }

    /// <summary>
    /// Only the given object is flagged. An entry with the same id in another list stays unflagged
    /// until initialize or setActiveInLocal reaches it. Prefs are saved at once, and the id is also
    /// sent through ParseClient.
    /// </summary>
    public static void setActive(BallData ballData)
    {
        ballData.isActive = true;
        PlayerPrefs.SetInt(getBallPrefKey(ballData.id), 1);
        PlayerPrefs.Save();
        ParseClient.addPurchasedBall(ballData.id);
    }

    internal static void setActiveInLocal(List<int> ballIds)
    {
        // A null or empty list changes nothing.
        if (ballIds != null && ballIds.Count > 0)
        {
            foreach(int ballId in ballIds)
            {
                // The pref is written even for ids found in neither list. eggList is searched only
                // when ballList has no match; ballListNewPrice entries are flagged as well.
                PlayerPrefs.SetInt(getBallPrefKey(ballId), 1);
                bool isBall = false;
                foreach (BallData ball in ballList)
                {
                    if (ball.id == ballId)
                    {
                        ball.isActive = true;
                        isBall = true;
                        break;
                    }

                }

                if (!isBall)
                {
                    foreach (BallData ball in eggList)
                    {
                        if (ball.id == ballId)
                        {
                            ball.isActive = true;
                            break;
                        }
                    }
                }

                // Unlike the searches above, this loop does not break, so every entry with the id
                // is flagged.
                foreach (BallData ball in ballListNewPrice)
                    if (ball.id == ballId) ball.isActive = true;
            }
        }
    }

    /// <summary>
    /// Returns the default id 0 when no ball has been chosen yet.
    /// </summary>
    public static int getCurrentBallId()
    {
        return PlayerPrefs.GetInt(PREFS_KEY_CURRENT_BALL_ID, DEFAULT_BALL_ID);
    }

    public static void setCurrentBallId(int id)
    {
        PlayerPrefs.SetInt(PREFS_KEY_CURRENT_BALL_ID, id);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The default ball is never deactivated. The pref is written as 0 but not saved here, and
    /// entries with the same id in other lists keep their flags.
    /// </summary>
    internal static void setInactiveInLocal(BallData data)
    {
        if (data.id != DEFAULT_BALL_ID)
        {
            data.isActive = false;
            PlayerPrefs.SetInt(getBallPrefKey(data.id), 0);
        }
    }

    /// <summary>
    /// Searches ballList and then eggList, never ballListNewPrice, and returns null when the id is
    /// absent. In new-pricing mode initialize flags only ballListNewPrice, so the object returned
    /// here may not show ownership.
    /// </summary>
    internal static BallData getBallById(int ballId)
    {
        foreach (BallData ball in ballList)
        {
            if (ball.id == ballId)
            {
                return ball;
            }

        }
        foreach (BallData ball in eggList)
        {
            if (ball.id == ballId)
            {
                return ball;
            }

        }
        return null;
    }
}

/// <summary>
/// A mutable catalogue entry shared by reference wherever the lists are handed out. The diamond
/// argument is stored as diamondSpent and rareClass as ballClass, which defaults to 0.
/// </summary>
public class BallData
{
    public int id, diamondSpent;
    public string ballName, iconName, prefabName;
    public bool isActive;
    public int ballClass;

    public BallData(int id, string ballName, string iconName, int diamond, string prefabName, int rareClass = 0)
    {
        this.id = id;
        this.ballName = ballName;
        this.iconName = iconName;
        this.diamondSpent = diamond;
        this.prefabName = prefabName;
        this.ballClass = rareClass;
    }
}
