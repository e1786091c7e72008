using UnityEngine;

public class ScoreCtrl : MonoBehaviour {
	public float energy = 100;
	public float maxEnergy = 100;
	
	public void SetHalfEnergy()
	{
		energy = maxEnergy / 2;
	}
}
