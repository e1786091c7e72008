using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts a fresh world and fresh settings, then drives the guide code through the example's commands.
public class GuideTests {
	readonly StringWriter log = new StringWriter();

	public GuideTests() {
		PlayerPrefs.DeleteAll();
		Restart();
		Console.SetError(log);
	}

	// A new world, with the settings read again from PlayerPrefs
	static void Restart() {
		Engine.Reset();
		typeof(GameData).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	static GuideManager Manager { get { return Object.FindObjectOfType(typeof(GuideManager)) as GuideManager; } }
	static GameObject UI(string path) { return Host.FindUI(path); }
	static int GuideButtons { get { return Engine.objects.Sum(o => o.GetComponents<GuideButton>().Length); } }

	// Starts in MainMenuScene and runs the first steps of example/walk.txt
	static void Walk(int steps) {
		Host.Run("load MainMenuScene");
		foreach(string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "walk.txt")).Take(steps))
			Host.Run(line);
	}

	[Fact]
	public void StartShowsGuide0InMainMenu() {
		Walk(0);
		Assert.Equal(0, Time.timeScale);
		Assert.NotNull(UI("MainMenu/StartButton/StartButton").GetComponent<GuideButton>());
	}

	[Fact]
	public void StartInSelectingSceneAfterMenuPartShowsGuide9() {
		GameData.Instance.settingData.isInGameTutorialOver = true;
		Host.Run("load SelectingScene");
		Assert.NotNull(UI("LevelList/Level2/Level2").GetComponent<GuideButton>());
	}

	[Fact]
	public void ShowRaisesWidgetsAndDimsAndAPathThatFindsNothingIsLogged() {
		Walk(0);
		GameObject start = UI("MainMenu/StartButton/StartButton");
		Assert.Equal(505, start.transform.parent.GetComponent<UIPanel>().depth);
		Assert.Equal("Pointer(Clone)", UI("MainMenu/Title/Title").transform.GetChild(0).name);
		Assert.Equal("Welcome!\nTap Start to play", Manager.guideInfo.text);
		Assert.True(Manager.dimmer.enabled);
		Assert.Equal(start.transform.position.x, Manager.ripples.position.x);

		Object.Destroy(UI("MainMenu/ModePanel"));
		Host.Run("click MainMenu/StartButton/StartButton");
		Assert.Contains("Error: UI not found!MainMenu/ModePanel", log.ToString());
		Assert.True(Manager.dimmer.enabled);
		Assert.Equal(0, Time.timeScale);
	}

	[Fact]
	public void GameSceneGuidesSetEnergyHideTheirWidgetAndPlaceTheInfo() {
		Walk(8);
		ScoreCtrl score = GameObject.Find("Player").GetComponent<ScoreCtrl>();
		EnergySpriteManager energy = UIController.Instance.energySpriteManager;
		Assert.Equal(50, score.energy);
		Assert.False(energy.CanClick);
		Host.Run("click HUD/EnergyBar/EnergyBar");
		Host.Run("click HUD/TipButton/TipButton");
		Assert.False(UI("HUD/TipButton").active);
		Assert.True(energy.CanClick);
		Host.Run("click HUD/EnergyButton/EnergyButton");
		Assert.Equal(-60, Manager.guideInfo.transform.localPosition.y);
	}

	[Fact]
	public void TapOnTheHighlightedControlAdvancesAndRestoresTheUI() {
		Walk(0);
		Host.Run("click MainMenu/ModePanel/StoryButton");
		Assert.NotNull(UI("MainMenu/StartButton/StartButton"));

		Host.Run("click MainMenu/StartButton/StartButton");
		Assert.Null(UI("MainMenu/StartButton/StartButton"));
		Assert.Equal(0, UI("MainMenu/Title").transform.childCount);
		Assert.Contains("\"tutorialProgress\":1", PlayerPrefs.GetString(SettingData.prefsKey));
		Assert.Equal(505, UI("MainMenu/ModePanel").GetComponent<UIPanel>().depth);
		Assert.Equal(1, GuideButtons);

		Host.Run("click MainMenu/ModePanel/StoryButton");
		Assert.Equal(10, UI("MainMenu/ModePanel").GetComponent<UIPanel>().depth);
		Assert.Equal(1, Time.timeScale);
		Assert.False(Manager.dimmer.enabled || Manager.ripples.gameObject.active || Manager.guideInfo.gameObject.active);
		Assert.Equal(0, GuideButtons);
	}

	[Fact]
	public void UpdateKeepsRippleAndDimmerOnTheButton() {
		Walk(0);
		GameObject start = UI("MainMenu/StartButton/StartButton");
		start.active = false;
		Engine.Frame();
		Assert.False(Manager.dimmer.gameObject.active);
		start.active = true;
		start.transform.localPosition = new Vector3(7, 0, 0);
		Engine.Frame();
		Assert.True(Manager.dimmer.gameObject.active);
		Assert.Equal(start.transform.position.x, Manager.ripples.position.x);
	}

	[Fact]
	public void LevelLoadShowsTheWaitingGuideWithOneManagerAndRemovesItWhenOver() {
		Walk(2);
		GuideManager first = Manager;
		Host.Run("load SelectingScene");
		Assert.Single(Engine.objects, o => o.name == "GuideManager");
		Assert.Same(first, Manager);
		Assert.Same(Object.FindObjectOfType(typeof(UIRoot)), first.uiRoot);
		GameObject level1 = UI("LevelList/Level1/Level1");
		Assert.NotNull(level1.GetComponent<GuideButton>());
		Assert.Null(level1.GetComponent<UIDragScrollView>());

		GameData.Instance.settingData.isTutorialOver = true;
		Host.Run("load GameScene_USA");
		Assert.Null(Manager);
	}

	[Fact]
	public void OnlyThePlayersFirstEntryTriggersTheGuide() {
		Walk(5);
		Host.Run("enter Enemy");
		Assert.Equal(0, GuideButtons);
		Host.Run("enter Player/Body");
		Host.Run("enter Player");
		Assert.Equal(0, Time.timeScale);
		Assert.Equal(1, GuideButtons);
	}

	[Fact]
	public void RippleShowsTheSecondRingAfterTheIntervalWhilePlayIsFrozen() {
		Walk(0);
		Ripple ripple = Manager.ripples.GetComponent<Ripple>();
		Assert.True(ripple.ripples[0].active);
		Assert.False(ripple.ripples[1].active);
		Assert.Equal(0, ripple.ripples[0].GetComponent<UITweener>().tweenFactor);
		Host.Run("wait " + ripple.interval);
		Assert.True(ripple.ripples[1].active);
	}

	[Fact]
	public void FinishSavesTheTutorialOverAndTheNextStartRemovesTheManager() {
		int events = FlurryAgent.events.Count;
		Walk(17);
		Assert.Contains("Guide All Over!", log.ToString());
		Assert.Equal(events + 1, FlurryAgent.events.Count);
		Assert.Equal(1, Time.timeScale);

		Restart();
		Walk(0);
		Assert.Null(Manager);
		Assert.Equal(0, GuideButtons);
	}
}
