using UnityEngine.UI;
using Xunit;

// Job 4: level dialogue. Typewriter lines; a line with a display time advances by itself, one without waits for the continue button.
public class DialogueTests
{
    [Fact]
    public void LevelDialogueTypesItsLinesAdvancesAndClosesOnContinue()
    {
        using var game = new GameRun();
        game.Do("wait 0.5", "click StartButton", "click LevelButton_1", "wait 0.3");
        Assert.True(OnScreen.Shows("DialoguePanel"));
        Assert.Equal("戴夫", OnScreen.Text("DialoguePanel/SpeakerNameText"));
        Assert.Equal("Dave", OnScreen.Any("DialoguePanel/AvatarImage").GetComponent<Image>().sprite.name);
        const string first = "僵尸要来了！快种下豌豆射手！", second = "点击落下的阳光来收集它。";
        string typed = OnScreen.Text("DialoguePanel/DialogueText");
        Assert.True(typed.Length > 0 && typed.Length < first.Length && first.StartsWith(typed), typed);
        Assert.False(OnScreen.Shows("DialoguePanel/ContinueButton"));

        game.Do("wait 1");
        Assert.Equal(first, OnScreen.Text("DialoguePanel/DialogueText"));
        Assert.False(OnScreen.Shows("DialoguePanel/ContinueButton"));

        // The first line's 3 s are up: the second one is typed, and it waits for the button.
        game.Do("wait 4", "wait 2");
        Assert.Equal(second, OnScreen.Text("DialoguePanel/DialogueText"));
        Assert.True(OnScreen.Shows("DialoguePanel/ContinueButton"));

        game.Do("click ContinueButton", "wait 0.5");
        Assert.False(OnScreen.Shows("DialoguePanel"));
    }

    // A level chosen at once after launch, while the panel's first hide still runs, shows its dialogue;
    // a second tap on continue while the ended dialogue fades out does nothing.
    [Fact]
    public void DialogueShowsRightAfterLaunchAndASecondContinueAtTheEndIsHarmless()
    {
        using var game = new GameRun();
        game.Do("click StartButton", "click LevelButton_1", "wait 0.5");
        Assert.True(OnScreen.Shows("DialoguePanel"));

        game.Do("wait 7", "click ContinueButton", "click ContinueButton", "wait 0.5");
        Assert.False(OnScreen.Shows("DialoguePanel"));
        Assert.DoesNotContain("Exception", game.Log.ToString());
    }
}
