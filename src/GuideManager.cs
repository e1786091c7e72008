/*
 * Runs a step-by-step tutorial over NGUI screens: a list of Guide steps is read from a JSON text
 * resource, and a persistent singleton shows the step at nextGuideIdx. Showing a step finds its
 * widgets under the UI root, lifts them above the dimmer by raising or adding a UIPanel at
 * targetDepth, wires GuideButton callbacks, places ripples and pointers, and sets time scale to
 * zero. A click calls MoveNext, which hides the step by restoring depths and parents, advances the
 * index, saves progress and shows the next step if it belongs to the current scene and needs no
 * trigger. Steps with needTrigger wait for TriggerGuide, and passing the last step marks the
 * tutorial over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class GuideManager : MonoBehaviour {
	/// <summary>
	/// One tutorial step, filled from JSON. Show and Hide work as a pair, because Hide uses the
	/// fields saved by Show to undo the depth and parent changes.
	/// </summary>
	public class Guide {
		public int id;
		public string buttonRelativePath;			//可点击的界面相对路径
		/*以下两个字段是只在我们的界面上必选填，且二选一*/
		public string showingWidgetPath;			//需要显示出来的界面**优先使用
		/// <summary>
		/// Taken from showingWidgetPath when that path is non-empty; otherwise only a value already
		/// assigned is used.
		/// </summary>
		public GameObject srcWidget;
		
		public GameObject srcButton;
		/// <summary>
		/// Original parent, and the wrapper that PullUpPanel creates when the widget has no UIPanel
		/// of its own; PushDownPanel uses both to undo the wrap.
		/// </summary>
		Transform srcWidgetParent;
		Transform srcWidgetNewParent;

		public string[] pointingWidgetPaths;		//指向的界面
		public GameObject[] pointingWidgets;
		public GameObject[] pointers;
		public Transform[] pointingWidgetParents;
		public Transform[] pointingWidgetNewParents;
		/// <summary>
		/// Saved depth for each pointing widget, or originalPanelDepth when a wrapper panel was
		/// added instead.
		/// </summary>
		public int[] pointingWidgetPanelDepth;

		public string info;

		public string sceneName;					//在哪个场景
		public int sceneId;
		public bool needTrigger;					//是否需要场景触发器来触发
		public GuideButton.CallbackType callbackType;		
		public bool disableAfterCallback;			//完成后是否显示为隐藏
		
		/// <summary>
		/// Sentinel meaning that no existing UIPanel was raised; PushDownPanel reads it to choose
		/// between restoring a depth and unwrapping.
		/// </summary>
		int srcPanelDepth = originalPanelDepth;		
		const int originalPanelDepth = -1000;
		
		/// <summary>
		/// InitSrcWidget runs before EnableWidgetsBySituation because that method checks srcButton
		/// and, for ids 7 and 8, reads srcWidget's height. Time scale is set to zero last.
		/// </summary>
		public void Show()
		{
			// Guides with id 4 and 6 turn clicking on the energy sprite manager off and back on;
			// id 4 also sets the player's energy to half.
			if(id == 4)
			{				
				UIController.Instance.energySpriteManager.CanClick = false;
				MainSceneContainer.Instance.GetCharContainer("Player").scoreCtrl.SetHalfEnergy();
			}
			if(id == 6)
				UIController.Instance.energySpriteManager.CanClick = true;
			
			InitSrcWidget();
			InitPointingWidgets();
			EnableWidgetsBySituation();
			
			Time.timeScale = 0;
		}
		
		public void Hide()
		{
			Time.timeScale = 1;
			PushDownPanel(srcWidget, ref srcPanelDepth, ref srcWidgetParent, ref srcWidgetNewParent);
			if(srcButton)
			{
				srcButton.RemoveComponentRecursively<GuideButton>();
			}
			
			if(pointers != null)
			{
				for(int i=0; i<pointers.Length; i++) 
				{
					Debug.LogWarning("destroy pointers "+i);
					GameObject.Destroy(pointers[i]);
					// Pointer i belongs to pointing widget i; PushDownPanel does nothing for a
					// widget that was not found.
					PushDownPanel(pointingWidgets[i], ref pointingWidgetPanelDepth[i], 
						ref pointingWidgetParents[i], ref pointingWidgetNewParents[i]);
				}
			}
			
			DisableAllWidgets();
			
			// Runs only after depths and parents are restored, so the deactivated widget is back
			// in its own hierarchy.
			if(disableAfterCallback && srcWidget)
				 srcWidget.SetActiveRecursively(false);
		}
		
		/// <summary>
		/// Example: a widget whose own UIPanel has depth 3 gets depth 505, and 3 is saved. A widget
		/// without a panel is moved under a new wrapper of the same name, and the wrapper gets a
		/// UIPanel at 505. The off and on toggle and the dirty labels make NGUI rebuild the widgets
		/// under their new panel.
		/// </summary>
		void PullUpPanel(GameObject go, ref int goPanelDepth, 
			ref Transform goParent, ref Transform goNewParent)
		{
			UIPanel panel = go.GetComponent<UIPanel>();
			if(panel != null)
			{
				goPanelDepth = panel.depth;
				panel.depth = GuideManager.Instance.targetDepth;
			}
			else
			{
				goParent = go.transform.parent;
				if(goParent)
				{
					// The wrapper is created under the same parent, so the widget keeps its place
					// in the hierarchy.
					goNewParent = NGUITools.AddChild(goParent.gameObject).transform;
					goNewParent.name = go.name;
					goNewParent.parent = goParent;
				}
				else
				{
					goNewParent = (new GameObject()).transform; 
				}
				go.transform.parent = goNewParent;
				UIPanel newPanel = goNewParent.gameObject.AddComponent<UIPanel>();
				newPanel.depth = GuideManager.Instance.targetDepth;
			}
			go.SetActiveRecursively(false);
			go.SetActiveRecursively(true);
			
			SetChildrenDirty<UILabel>(go);
		}
		
		void SetChildrenDirty<T>(GameObject go) where T:UIWidget
		{
			SetChildrenDirty<T>(go.transform);
		}
		
		/// <summary>
		/// Walks the whole subtree depth-first and marks each widget of type T dirty.
		/// </summary>
		void SetChildrenDirty<T>(Transform t) where T:UIWidget
		{
			T uiWidget = t.GetComponent<T>();
			if(uiWidget)
				uiWidget.SetDirty();
			for(int i =0; i < t.childCount; i++)
			{
				SetChildrenDirty<T>(t.GetChild(i));
			}
		}
		
		/// <summary>
		/// The sentinel depth means a wrapper was added, so the widget goes back to its parent and
		/// the wrapper is destroyed. Otherwise the saved depth is written back to the widget's own
		/// UIPanel.
		/// </summary>
		void PushDownPanel(GameObject go, ref int goPanelDepth, 
			ref Transform goParent, ref Transform goNewParent)
		{
			if(go)
			{
				if(goPanelDepth == originalPanelDepth)
				{
					go.transform.parent = goParent;
					GameObject.Destroy(goNewParent.gameObject);
				}
				else
				{
					go.GetComponent<UIPanel>().depth = goPanelDepth;
				}
			}
		}
		
		/// <summary>
		/// If the path lookup fails, this logs and returns before any panel is lifted or any button
		/// is wired.
		/// </summary>
		void InitSrcWidget()
		{
			if(!string.IsNullOrEmpty(showingWidgetPath))
			{
				srcWidget = GuideManager.Instance.FindUIByPath(showingWidgetPath);
				if(!srcWidget)
				{
					Debug.LogError("UI not found, please check the path!");
					return;
				}
			}			
			
			if(srcWidget)
			{
				// Moves the guide objects to the widget's layer so they render in the same layer
				// as the widget.
				SetGuideLayerSameAsSrcWidget(srcWidget.layer);
				// The drag scroll view is destroyed, and Hide does not restore it.
				UIDragScrollView drag = srcWidget.GetComponent<UIDragScrollView>();
				if(drag)
					GameObject.Destroy(drag);
				
				PullUpPanel(srcWidget, ref srcPanelDepth, ref srcWidgetParent, ref srcWidgetNewParent);
				
				// An empty buttonRelativePath makes the whole source widget the clickable button.
				if(!string.IsNullOrEmpty(buttonRelativePath))
				{	
					srcButton = GuideManager.Instance.FindUIByRelativePath(srcWidget.transform, buttonRelativePath);
				}
				else
				{
					srcButton = srcWidget;
				}
				
				if(!srcButton)
				{
					Debug.LogError("UI not found, please check the path!");
					return;
				}
				
				if(!srcButton)
				{
					Debug.LogError("srcButton or cloneButton not found!");
					return;
				}
				
				// A GuideButton and a BoxCollider are added across the button's subtree, and each
				// callback calls MoveNext using this step's callbackType.
				GuideButton[] gbs = srcButton.AddComponentRecursively<GuideButton, BoxCollider>();
				Debug.LogWarning("gbs length:"+gbs.Length);
				for(int i=0; i<gbs.Length; i++)
				{
					gbs[i].SetCallback(delegate() { 
												GuideManager.Instance.MoveNext();
											}, this.callbackType);
				}
				
				// Ripples start on the button; UpdateGuideUIStatus keeps them there on every
				// frame.
				GuideManager.Instance.ripples.transform.position = srcButton.transform.position;
			}
		}
		
		void SetGuideLayerSameAsSrcWidget(int layer)
		{
			NGUITools.SetLayer(GuideManager.Instance.gameObject, layer);
		}
		
		/// <summary>
		/// Every array is sized to the path count. All depths are set to the sentinel before any
		/// PullUpPanel call, so entries that are skipped keep the unwrap meaning.
		/// </summary>
		void InitPointingWidgets()
		{
			if(pointingWidgetPaths == null || pointingWidgetPaths.Length == 0)
				return;
			
			pointingWidgets = new GameObject[pointingWidgetPaths.Length];
			pointers = new GameObject[pointingWidgetPaths.Length];
			pointingWidgetParents = new Transform[pointingWidgetPaths.Length];
			pointingWidgetNewParents = new Transform[pointingWidgetPaths.Length];
			pointingWidgetPanelDepth = new int[pointingWidgetPaths.Length];
			for(int i =0; i < pointingWidgetPanelDepth.Length; i++)
			{
				pointingWidgetPanelDepth[i] = originalPanelDepth;
			}
			
			for(int i=0; i<pointingWidgetPaths.Length; i++)
			{
				if(string.IsNullOrEmpty(pointingWidgetPaths[i]))
					continue;
				string path = pointingWidgetPaths[i];
				pointingWidgets[i] = GuideManager.Instance.FindUIByPath(path);
				
				if(pointingWidgets[i])
				{
					PullUpPanel(pointingWidgets[i], ref pointingWidgetPanelDepth[i], 
						ref pointingWidgetParents[i], ref pointingWidgetNewParents[i]);
				}
				
				// A clone of the pointer template is made for each non-empty path.
				pointers[i] = GameObject.Instantiate(GuideManager.Instance.pointer.gameObject) as GameObject;
				Debug.LogWarning(pointers[i].name);
				UISprite sprite = pointers[i].GetComponent<UISprite>();
				if(sprite)
				{
					sprite.MakePixelPerfect();
					pointers[i].transform.parent = pointingWidgets[i].transform;
					// MakePixelPerfect runs first, so the size used here is the sprite's native
					// size. Example: a 64x48 sprite is placed at (-32, -24) inside its widget.
					pointers[i].transform.localPosition = new Vector3(-sprite.width/2, -sprite.height/2, 0);
					pointers[i].transform.localRotation = Quaternion.identity;
					pointers[i].transform.localScale = Vector3.one;
				}
				else
				{
					Debug.LogError("UISprite not found!");
				}
			}
			
			Debug.LogWarning("Pointers length:"+pointers.Length);
		}
		
		void DisableAllWidgets()
		{
			GuideManager.Instance.dimmer.enabled = false;
			GuideManager.Instance.ripples.gameObject.SetActiveRecursively(false);
			GuideManager.Instance.pointer.gameObject.SetActiveRecursively(false);
			NGUITools.SetActive(GuideManager.Instance.guideInfo.gameObject, false);
		}
		
		/// <summary>
		/// Starts with everything off and then turns on the dimmer. Ripples are shown only when a
		/// button exists, and the info label only when there is text.
		/// </summary>
		void EnableWidgetsBySituation()
		{
			Debug.LogWarning("EnableWidgetsBySituation");
			DisableAllWidgets();
			GuideManager.Instance.dimmer.enabled = true;
			
			if(srcButton)
			{
				GuideManager.Instance.ripples.gameObject.active = true;
				Debug.LogWarning("enabled ripples");
			}
			
			Debug.LogWarning("info:"+info);
			if(!string.IsNullOrEmpty(info))
			{
				UILabel guideInfo = GuideManager.Instance.guideInfo;
				// Each '#' becomes a line break, so "Tap#here" shows as two lines; the result is
				// stored back into info.
				info = info.Replace('#','\n');
				guideInfo.text = info;
				if(!guideInfo.gameObject.active)
					guideInfo.gameObject.SetActiveRecursively(true);
				guideInfo.enabled = true;
				
				// Shrinking the label to 1x1 first lets MakePixelPerfect size it from the new
				// text.
				guideInfo.SetDimensions(1, 1);
				guideInfo.MakePixelPerfect();
				
				// Places the label directly below the source widget. Example: with a widget 200
				// high and a label 40 high, y = -(100 + 20) = -120.
				if(this.id == 7 || this.id == 8) {
					guideInfo.transform.localPosition = new Vector3(0, Mathf.CeilToInt(-(this.srcWidget.GetComponent<UIWidget>().height /2+ guideInfo.height/2)), 0);
				}
			}
		}
		
		/// <summary>
		/// Called every frame from Update. The dimmer object is active only while the button object
		/// is active, and the ripples follow the button.
		/// </summary>
		public void UpdateGuideUIStatus()
		{
			if(GuideManager.Instance.ripples && 
				GuideManager.Instance.ripples.transform && srcButton)
			{
				bool visible = srcButton.active;
				GuideManager.Instance.dimmer.gameObject.active = visible;
				
				GuideManager.Instance.ripples.transform.position = srcButton.transform.position;
			}
		}
	}
	
	public UISprite dimmer;
	public UILabel guideInfo;
	public UISprite guideSprite;
	public UISprite pointer;
	public Transform ripples;
	public UIRoot uiRoot;
	
	static GuideManager _instance;
	List<Guide> guideList;
	
	
	int nextGuideIdx;
	/// <summary>
	/// Depth given to the panels lifted by each Guide.
	/// </summary>
	public int targetDepth = 505;
	/// <summary>
	/// Compared with Guide.sceneId, which is an index into sceneNames. OnLevelWasLoaded sets it
	/// from the loaded level number, so a step appears only where the two numbers agree.
	/// </summary>
	int currSceneId = -1;
	string[] sceneNames = new string[] {"PreLoadingScene_Fake",
										"PreLoadingScene",
										"MainMenuScene",
										"SelectingScene",
										"GameScene_USA"};
	
	/// <summary>
	/// Finds an existing GuideManager or creates one the first time it is needed.
	/// </summary>
	public static GuideManager Instance
	{
		get
		{
			if(!_instance)
			{
				_instance = FindObjectOfType(typeof(GuideManager)) as GuideManager;
				
				if(!_instance)
				{
					_instance = new GameObject("GuideManager").AddComponent<GuideManager>();
				}
			}

			return _instance;
		}
	}		
		
	/// <summary>
	/// A second instance destroys itself, so only one manager survives scene loads.
	/// </summary>
	void Awake ()
	{
		if(_instance != null && _instance != this)
		{
			DestroyImmediate(this.gameObject);
			return;
		}
		_instance = this;
		
		DontDestroyOnLoad(this.gameObject);
		Init();
	}
	
	/// <summary>
	/// Copies the scene's UIRoot transform so the guide overlay matches the UI scale. It runs again
	/// after every level load.
	/// </summary>
	void ResetUiRoot()
	{
		uiRoot = FindObjectOfType(typeof(UIRoot)) as UIRoot;
		if(uiRoot)
		{
			this.transform.localScale = uiRoot.transform.localScale;
			this.transform.localPosition = uiRoot.transform.localPosition;
			this.transform.localRotation = uiRoot.transform.localRotation;
		}
	}
	
	/// <summary>
	/// Starts at index 9 in SelectingScene when the in-game tutorial is over, and at index 0 in
	/// MainMenuScene when it is not; in any other case the index is left unchanged. The chosen step
	/// is shown at once, with no scene or trigger check.
	/// </summary>
	public void Init()
	{		
		ResetUiRoot();	
				
		InitGuideList();
		
		if(GameData.Instance.settingData.isTutorialOver)
		{
			DestroyImmediate(this.gameObject);
			return;
		}
		
		//如果是InGame提示时
		if(GameData.Instance.settingData.isInGameTutorialOver && Application.loadedLevelName == "SelectingScene")
		{
			nextGuideIdx = 9;
			currSceneId = 3;
		}
		else if(!GameData.Instance.settingData.isInGameTutorialOver && Application.loadedLevelName == "MainMenuScene")
		{
			nextGuideIdx = 0;
			currSceneId = 2;
		}
		
		if(guideList != null && guideList.Count > 0)
		{
			guideList[nextGuideIdx].Show();
		}
		else
		{
			Debug.LogError("guideList is null or empty!");
		}
		
		SetAllGuideObjLayers();
	}
	
	void SetAllGuideObjLayers()
	{
		NGUITools.SetLayer(this.gameObject, LayerMask.NameToLayer("UI"));		
	}
			
	void InitGuideList()
	{
		TextAsset ta = Resources.Load("Config/Guide", typeof(TextAsset)) as TextAsset;
		ta.text.Trim();
		
		guideList = JsonMapper.ToObject<List<Guide>>(ta.text);		
		foreach(Guide g in guideList)
		{			
			// On an unknown scene name this logs an error and stops processing the rest of the
			// list.
			int id = SceneName2Id(g.sceneName); 
			if(id<0)
			{
				Debug.LogError("InitGuideList: scene not found:"+g.sceneName);
				return;
			}
			
			g.sceneId = id;
		}
	}	
	
	/// <summary>
	/// Saves the next step's id as progress, or ends the guide once the index passes the last step.
	/// Settings are saved in both cases.
	/// </summary>
	void MoveNext()
	{
		guideList[nextGuideIdx].Hide();
		Debug.LogWarning("MoveNext");
		nextGuideIdx++;
		Debug.LogWarning(nextGuideIdx);
		Debug.LogWarning(guideList.Count);
		if(nextGuideIdx < guideList.Count)
		{
			//保存新教学进度		
			GameData.Instance.settingData.tutorialProgress = guideList[nextGuideIdx].id;
			PrepareGuideIfFound(currSceneId);
		}
		else
		{
			SetGuideOver();
		}
		GameData.Instance.settingData.Save(SettingData.prefsKey);
	}
	
	/// <summary>
	/// Used by GuideTriggerer for steps with needTrigger; it shows the step without checking the
	/// scene.
	/// </summary>
	public void TriggerGuide()
	{
		if(nextGuideIdx < guideList.Count)
			guideList[nextGuideIdx].Show();
	}
	
	void OnLevelWasLoaded(int level)
	{
		if(GameData.Instance.settingData.isTutorialOver)
		{
			Destroy(this.gameObject);
		}
		
		currSceneId = level;
		ResetUiRoot();
		
		PrepareGuideIfFound(level);
	}
	
	int SceneName2Id(string sceneName)
	{
		for(int i=0; i<sceneNames.Length; i++)
		{
			if(sceneName == sceneNames[i])
				return i;
		}
		return -1;
	}
	
	/// <summary>
	/// Shows the step only if it belongs to this scene and needs no trigger; otherwise it waits.
	/// </summary>
	void PrepareGuideIfFound(int sceneId)
	{			
		if(nextGuideIdx < 0 || nextGuideIdx >= guideList.Count)
			return;
		Guide g = guideList[nextGuideIdx];
		if(g.sceneId == sceneId && !g.needTrigger)
		{	
			StartCoroutine(DelayShowGuideWhenLevelLoaded(g));
		}
	}
	
	IEnumerator DelayShowGuideWhenLevelLoaded(Guide g)
	{
		yield return new WaitForEndOfFrame();
		g.Show();						
	}
	
	/// <summary>
	/// Find is relative to uiRoot, so a leading "UIRoot/" is removed; for example,
	/// "UIRoot/Panel/Btn" becomes "Panel/Btn".
	/// </summary>
	GameObject FindUIByPath(string path)
	{
		if(path.StartsWith("UIRoot/"))
			path = path.Remove(0, "UIRoot/".Length);
		Transform t = uiRoot.transform.Find(path);
		
		if(!t)
		{
			Debug.LogError("UI not found!"+path);
			return null;
		}
		return t.gameObject;
	}
	
	GameObject FindUIByRelativePath(Transform t, string relativePath)
	{		
		if(t)
		{
			Transform ret = t.Find(relativePath);
			if(ret)
				return ret.gameObject;
		}
		else
		{
			Debug.LogError("relative srcUI not found!");
		}
		Debug.LogError("relative UI not found!");
		return null;
	}
	
	void Update()
	{
		if(nextGuideIdx < guideList.Count)
			guideList[nextGuideIdx].UpdateGuideUIStatus();	
	}
	
	/// <summary>
	/// Hides the current step, marks the tutorial over, saves it and reports the finish through
	/// Platform.
	/// </summary>
	public void SetGuideOver()
	{
		Debug.LogWarning("Guide All Over!");
		if(nextGuideIdx < guideList.Count)
			guideList[nextGuideIdx].Hide();
		GameData.Instance.settingData.isTutorialOver = true;
		GameData.Instance.settingData.Save(SettingData.prefsKey);
		Platform.FlurryLog_FinishGuide();
	}
}
