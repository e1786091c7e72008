using UnityEngine;

public class EnergySpriteManager : MonoBehaviour {
	public bool CanClick = true;
}
