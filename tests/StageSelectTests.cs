/*
 * Covers the stage list scene. It checks the cards built from seeded progress, the first-login
 * window, category switching, and opening unlocked stages. It also checks the timer, reward video
 * and clear-count locks, the frame sprite chosen for each lock and progress, and the countdown
 * label format. Seed takes pairs such as "1:3" before a run. Cards, Row and Child read back the
 * built cards, saved rows and card children afterwards.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

public class StageSelectTests
{
    [Fact]
    public void StageList_ShowsEveryStageWithItsImageLockFrameAndSavedProgress()
    {
        string dir = NewDir();
        Seed("1:2");
        // Stage 1's saved picture has 'a' in its first cell and blanks in the other 19. Its made
        // texture is therefore C('a') at (0, 0) and clear at (1, 0), while card 2 has nothing
        // saved and is fully transparent.
        Saved("stage_1", "a" + new string(' ', 19), new string(' ', 20));
        Run("StageSelect", dir);

        var cards = Cards();
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, cards.Select(c => c.stageId));
        Assert.Equal("frame_0 frame_1 frame_2", string.Join(" ", cards.Take(3).Select(c => c.lockSprite.spriteName)));
        Assert.Equal(20, Tex(cards[0].monochroRemderer).width);
        Texture2D made = Tex(cards[0].makeRenderer);
        Assert.Equal(C('a'), made.GetPixel(0, 0));
        Assert.Equal(Color.clear, made.GetPixel(1, 0));
        Assert.All(Tex(cards[1].makeRenderer).GetPixels(), p => Assert.Equal(0, p.a));
        // Cards sit two to a row, 220 apart on both axes, so the fourth card is one column right
        // of and one row below the first.
        Assert.Equal(new Vector3(220, -220, 0), cards[3].transform.localPosition - cards[0].transform.localPosition);
    }

    [Fact]
    public void FirstLoginWindow_OpensOnTheFirstLaunchOnly()
    {
        string dir = NewDir();
        bool first = false;
        // The window shows on the first run only; the second run in the same directory finds it
        // closed.
        Run("StageSelect", dir, (Action)(() => first = IsOpen("FirstLoginWindow")), "click FirstLoginWindowClose");
        Assert.True(first);
        Assert.False(IsOpen("FirstLoginWindow"));

        Run("StageSelect", dir);
        Assert.False(IsOpen("FirstLoginWindow"));
    }

    [Fact]
    public void Categories_SwitchTheListAndMadeOnlyShowsPlayedStages()
    {
        string dir = NewDir();
        Seed("1:2 5:3 2:1");
        int[] second = null, made = null, reloaded = null;
        int category = -1;
        float column = 0;
        // Category 2 lists stages 5 and 6. Category 1 with true lists only played stages, 1 and 5,
        // leaving out stage 2 seeded at 1. Reloading the scene keeps that list, and category 0
        // then lists all six.
        Run("StageSelect", dir,
            "call StageSelectManager ChangeCategory 2 false", (Action)(() => second = Cards().Select(c => c.stageId).ToArray()),
            "call StageSelectManager ChangeCategory 1 true", (Action)(() =>
            {
                made = Cards().Select(c => c.stageId).ToArray();
                category = Get<StageSelectManager>("StageSelectManager").selectCategory;
                column = Cards()[1].transform.localPosition.x;
            }),
            "scene StageSelect", (Action)(() => reloaded = Cards().Select(c => c.stageId).ToArray()),
            "call StageSelectManager ChangeCategory 0 true");

        Assert.Equal(new[] { 5, 6 }, second);
        Assert.Equal(new[] { 1, 5 }, made);
        Assert.Equal(made, reloaded);
        Assert.Equal(0, category);
        Assert.Equal(220, column);
        Assert.Equal(6, Cards().Count);
    }

    [Fact]
    public void UnlockedCard_OpensItsStageInTheGame()
    {
        string dir = NewDir();
        // The 1.2 s wait covers the spot 3 interstitial and the move to Game.
        string printed = Run("StageSelect", dir, "click Stage(Clone)#5", "wait 1.2");

        Assert.Equal("Game", Scene);
        Assert.Equal(5, GameManager.stageID);
        Assert.Equal("stage_5", GameManager.spriteName);
        Assert.Contains("Ad shown: spot 3", printed);
    }

    [Fact]
    public void TimerLock_StartsACountdownShownOnTheCardThenOpens()
    {
        string dir = NewDir();
        bool asked = false, started = false, busy = false, opened = false;
        string countdown = null;
        // The countdown after one second starts with 00:00:5, so the timer is 60 s. Waiting 59.5 s
        // more sets progress to 1 and hides the timer, and the last click opens the game and
        // resets unlockingStageId to 0.
        Run("StageSelect", dir,
            "click Stage(Clone)#2", (Action)(() => asked = IsOpen("TimerWindow") && Text("TimerWindowLabel").Contains("open it?")),
            "click StartTimer", (Action)(() => started = !IsOpen("TimerWindow") && MainManager.instance.unlockingStageId == 2),
            "wait 1", (Action)(() => countdown = Child(Cards()[1], "Timer").activeSelf ? Child(Cards()[1], "TimerLabel").GetComponent<UILabel>().text : null),
            "click Stage(Clone)#2", (Action)(() => busy = IsOpen("TimerErrorWindow") && Text("TimerErrorWindowLabel").Contains("opening this stage")),
            "click TimerErrorWindowClose", "wait 59.5", (Action)(() => opened = Row(2).progress == 1 && !Child(Cards()[1], "Timer").activeSelf),
            "click Stage(Clone)#2");

        Assert.True(asked);
        Assert.True(started);
        Assert.StartsWith("00:00:5", countdown);
        Assert.True(busy);
        Assert.True(opened);
        Assert.Equal("Game", Scene);
        Assert.Equal(2, GameManager.stageID);
        Assert.Equal(0, MainManager.instance.unlockingStageId);
    }

    [Fact]
    public void RewardLock_OpensTheStageAfterTheVideo()
    {
        string dir = NewDir();
        bool asked = false;
        string printed = Run("StageSelect", dir, "wait 4",
            "click Stage(Clone)#3", (Action)(() => asked = IsOpen("RewardWindow") && Text("RewardWindowLabel").Contains("watch")),
            "click ShowReward", "wait 0.5");

        Assert.True(asked);
        Assert.Contains("Ad shown: spot 2", printed);
        // Once spot 2 has been shown, the stage's progress is no longer 0 and the game opens on
        // stage 3.
        Assert.NotEqual(0, Row(3).progress);
        Assert.Equal("Game", Scene);
        Assert.Equal(3, GameManager.stageID);
    }

    [Fact]
    public void ClearCountLock_TellsTheClearsLeftThenOpensOnceMet()
    {
        string dir = NewDir();
        Run("StageSelect", dir, "click Stage(Clone)#4");
        Assert.True(IsOpen("StageErrorWindow"));
        Assert.Equal("Completion of 1 more within this same category will be released", Text("StageErrorWindowLabel"));
        Assert.Equal("StageSelect", Scene);

        Seed("1:3");
        // With no clears, card 4 needs one more; seeding 1:3 supplies that clear, and the same
        // click opens stage 4.
        Run("StageSelect", dir, "click Stage(Clone)#4");
        Assert.Equal("Game", Scene);
        Assert.Equal(4, GameManager.stageID);
    }

    [Theory]
    [InlineData("", "frame_0 frame_1 frame_2 frame_3 frame_0 frame_3")]
    [InlineData("1:3 2:1 3:2 4:2 5:2", "frame_4 frame_1_2 frame_2_2 frame_3_2 frame_0 frame_3")]
    [InlineData("2:3 3:3 4:3", "frame_0 frame_4 frame_4 frame_4 frame_0 frame_3")]
    public void LockFrame_FollowsLockTypeAndProgress_OnNewAndReusedCards(string rows, string frames)
    {
        string dir = NewDir();
        Seed(rows);
        string created = null;
        // Frames are read on the newly built cards, then again after switching to category 2 and
        // back, so reused cards must get the same sprites.
        Run("StageSelect", dir, (Action)(() => created = string.Join(" ", Cards().Select(c => c.lockSprite.spriteName))),
            "call StageSelectManager ChangeCategory 2 false", "call StageSelectManager ChangeCategory 0 false");

        Assert.Equal(frames, created);
        Assert.Equal(frames, string.Join(" ", Cards().Select(c => c.lockSprite.spriteName)));
    }

    [Theory]
    [InlineData("#4", "5:3", "1 more within this same category")]
    [InlineData("#4", "1:3 2:2", null)]
    [InlineData("#6", "1:3 2:2", "1 more will be released")]
    [InlineData("#6", "1:3 5:3", null)]
    public void ClearCounts_CategoryLockCountsItsCategory_AllLockCountsEveryClear(string card, string rows, string error)
    {
        string dir = NewDir();
        Seed(rows);
        Run("StageSelect", dir, "click Stage(Clone)" + card);

        Assert.Equal(error == null ? "Game" : "StageSelect", Scene);
        if (error != null)
        {
            Assert.Contains(error, Text("StageErrorWindowLabel"));
        }
    }

    [Theory]
    [InlineData(59.5f, "00:00:59")]
    [InlineData(3725.5f, "01:02:05")]
    [InlineData(86399.5f, "23:59:59")]
    public void CardTimer_ShowsTheTimeLeftAsHoursMinutesSeconds(float seconds, string label)
    {
        string dir = NewDir();
        Run("StageSelect", dir, (Action)(() =>
        {
            MainManager.instance.unlockingStageId = 2;
            MainManager.instance.unlockTimer = seconds;
        }), "wait 0.017");

        Assert.Equal(label, Child(Cards()[1], "TimerLabel").GetComponent<UILabel>().text);
    }
}
