// The start: plays Unity's part for the guide code on the stand-ins in stubs/. It builds the
// scenes in code and turns typed commands into taps, level loads, trigger entries and frames.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using LitJson;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Host {
	// The build order, as GuideManager's sceneNames
	static string[] sceneNames = { "PreLoadingScene_Fake", "PreLoadingScene", "MainMenuScene", "SelectingScene", "GameScene_USA" };

	public static void Main(string[] args) {
		Console.Write(Run("load " + (args.Length > 0 ? args[0] : "MainMenuScene")));
		string line;
		while((line = Console.ReadLine()) != null)
			if(line.Trim() != "") {
				Console.WriteLine("> " + line);
				Console.Write(Run(line));
			}
	}

	// Carries out one command, runs two frames and returns what the screen shows
	public static string Run(string command) {
		string[] words = command.Trim().Split(' ', 2);
		string arg = words.Length > 1 ? words[1].Trim() : "";
		string error = null;
		float seconds;
		if(words[0] == "click") error = Click(arg);
		else if(words[0] == "load") error = Load(arg);
		else if(words[0] == "enter") error = Enter(arg);
		else if(words[0] == "wait" && float.TryParse(arg, out seconds)) {
			for(float end = Time.realtimeSinceStartup + seconds; Time.realtimeSinceStartup < end; Thread.Sleep(10))
				Engine.Frame();
		}
		else error = "unknown command: " + command;
		Engine.Frame();
		Engine.Frame();
		return (error == null ? "" : error + "\n") + Screen();
	}

	public static GameObject FindUI(string path) {
		UIRoot root = Object.FindObjectOfType(typeof(UIRoot)) as UIRoot;
		Transform t = root ? root.transform.Find(path) : null;
		return t ? t.gameObject : null;
	}

	// A tap as NGUI makes it: OnPress(true), OnPress(false), then OnClick on the collider's object
	static string Click(string path) {
		GameObject go = FindUI(path);
		if(!go || !go.GetComponent<Collider>())
			return "nothing to tap at " + path;
		go.SendMessage("OnPress", true);
		go.SendMessage("OnPress", false);
		go.SendMessage("OnClick", null);
		return null;
	}

	// The object at path walks into the scene's trigger zone
	static string Enter(string path) {
		GameObject go = GameObject.Find(path), zone = GameObject.Find("TriggerZone");
		if(!go || !go.GetComponent<Collider>() || !zone)
			return "nothing to enter with " + path;
		zone.SendMessage("OnTriggerEnter", go.GetComponent<Collider>());
		return null;
	}

	static string Load(string scene) {
		int index = Array.IndexOf(sceneNames, scene);
		if(index < 0)
			return "unknown scene: " + scene;
		Application.LoadLevel(scene, index, () => Build(scene));
		return null;
	}

	// The scene as the game holds it: under a UIRoot every widget the guide list names for it
	static void Build(string scene) {
		GameObject root = new GameObject("UIRoot");
		root.AddComponent<UIRoot>();
		root.layer = LayerMask.NameToLayer("UI");
		TextAsset list = Resources.Load("Config/Guide", typeof(TextAsset)) as TextAsset;
		foreach(GuideManager.Guide g in JsonMapper.ToObject<List<GuideManager.Guide>>(list.text)) {
			if(g.sceneName != scene)
				continue;
			GameObject widget = Widget(root, g.showingWidgetPath);
			(string.IsNullOrEmpty(g.buttonRelativePath) ? widget : Widget(widget, g.buttonRelativePath)).AddComponent<BoxCollider>();
			foreach(string path in g.pointingWidgetPaths ?? new string[0])
				Widget(root, path);
		}
		if(scene == "GameScene_USA") {
			GameObject ui = new GameObject("UIController");
			ui.AddComponent<UIController>().energySpriteManager = ui.AddComponent<EnergySpriteManager>();
			new GameObject("MainSceneContainer").AddComponent<MainSceneContainer>();
			GameObject player = new GameObject("Player");
			player.AddComponent<BoxCollider>();
			player.AddComponent<CharContainer>().scoreCtrl = player.AddComponent<ScoreCtrl>();
			Child(player, "Body").AddComponent<BoxCollider>();
			new GameObject("Enemy").AddComponent<BoxCollider>();
			GameObject zone = new GameObject("TriggerZone");
			zone.AddComponent<BoxCollider>();
			zone.AddComponent<GuideTriggerer>();
			return;
		}
		GuideManager m = new GameObject("GuideManager").AddComponent<GuideManager>();
		m.dimmer = Child(m.gameObject, "Dimmer").AddComponent<UISprite>();
		m.guideInfo = Child(m.gameObject, "GuideInfo").AddComponent<UILabel>();
		m.guideSprite = Child(m.gameObject, "GuideSprite").AddComponent<UISprite>();
		m.pointer = Child(m.gameObject, "Pointer").AddComponent<UISprite>();
		m.pointer.spriteWidth = 64;
		m.pointer.spriteHeight = 32;
		m.ripples = Child(m.gameObject, "Ripples").transform;
		Ripple ripple = m.ripples.gameObject.AddComponent<Ripple>();
		ripple.ripples = new GameObject[] { Child(m.ripples.gameObject, "Ring0"), Child(m.ripples.gameObject, "Ring1") };
		foreach(GameObject ring in ripple.ripples)
			ring.AddComponent<UITweener>();
	}

	static GameObject Child(GameObject parent, string name) {
		GameObject go = NGUITools.AddChild(parent);
		go.name = name;
		return go;
	}

	// Makes each missing object of the path as a UISprite: a "...Panel" gets a UIPanel of its
	// own, an item of a "...List" a UIDragScrollView
	static GameObject Widget(GameObject parent, string path) {
		foreach(string part in path.Replace("UIRoot/", "").Split('/')) {
			Transform t = parent.transform.Find(part);
			GameObject go = t ? t.gameObject : Child(parent, part);
			if(!t) {
				go.transform.localPosition = new Vector3(100 * parent.transform.childCount, 0, 0);
				go.AddComponent<UISprite>();
				if(part.EndsWith("Panel"))
					go.AddComponent<UIPanel>().depth = 10;
				if(parent.name.EndsWith("List"))
					go.AddComponent<UIDragScrollView>();
			}
			parent = go;
		}
		return parent;
	}

	public static string Screen() {
		StringBuilder s = new StringBuilder("timeScale " + Time.timeScale + "\n");
		GuideManager m = Object.FindObjectOfType(typeof(GuideManager)) as GuideManager;
		if(!m)
			s.Append("no guide\n");
		else {
			s.Append("dimmer " + (m.dimmer.enabled && m.dimmer.gameObject.active ? "on" : "off") + "\n");
			if(m.guideInfo.gameObject.active)
				s.Append("info \"" + m.guideInfo.text.Replace("\n", "\\n") + "\" " + m.guideInfo.width + "x" + m.guideInfo.height + " at " + m.guideInfo.transform.localPosition + "\n");
			if(m.ripples.gameObject.active) {
				s.Append("ripple at " + m.ripples.position + ", showing");
				foreach(GameObject ring in m.ripples.GetComponent<Ripple>().ripples)
					s.Append(ring.active ? " " + ring.name : "");
				s.Append("\n");
			}
		}
		UIRoot root = Object.FindObjectOfType(typeof(UIRoot)) as UIRoot;
		if(root)
			Tree(root.transform, "", s);
		return s.ToString();
	}

	static void Tree(Transform t, string indent, StringBuilder s) {
		UIPanel panel = t.GetComponent<UIPanel>();
		s.Append(indent + t.name + (panel ? " [UIPanel " + panel.depth + "]" : "") + (t.GetComponent<GuideButton>() ? " [GuideButton]" : "")
			+ (t.name.StartsWith("Pointer") ? " [pointer]" : "") + (t.gameObject.active ? "" : " (inactive)") + "\n");
		for(int i = 0; i < t.childCount; i++)
			Tree(t.GetChild(i), indent + "  ", s);
	}
}
