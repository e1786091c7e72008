using UnityEngine;
using LitJson;

public class GameData {
	static GameData instance;
	public SettingData settingData;
	
	public static GameData Instance
	{
		get
		{
			if(instance == null)
				instance = new GameData();
			return instance;
		}
	}
	
	GameData()
	{
		string json = PlayerPrefs.GetString(SettingData.prefsKey);
		settingData = string.IsNullOrEmpty(json) ? new SettingData() : JsonMapper.ToObject<SettingData>(json);
	}
}
