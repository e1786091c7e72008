using UnityEngine;

public class CharContainer : MonoBehaviour {
	public ScoreCtrl scoreCtrl;
}
