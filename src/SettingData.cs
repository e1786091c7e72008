using UnityEngine;
using LitJson;

public class SettingData {
	// Not public, so LitJson neither writes it nor fails to read it back.
	internal const string prefsKey = "SettingData";
	
	public bool isTutorialOver;
	public bool isInGameTutorialOver;
	public int tutorialProgress;
	
	public void Save(string key)
	{
		PlayerPrefs.SetString(key, JsonMapper.ToJson(this));
		PlayerPrefs.Save();
	}
}
