using UnityEngine;

public class UIController : MonoBehaviour {
	public static UIController Instance;
	public EnergySpriteManager energySpriteManager;
	
	void Awake()
	{
		Instance = this;
	}
}
