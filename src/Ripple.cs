/*
 * Each time it is enabled, it hides all ripple objects, restarts the tweens on the first one,
 * waits interval seconds of real time and then restarts the second. Using real time keeps it
 * running while Show holds the time scale at zero.
 */
using UnityEngine;
using System.Collections;

public class Ripple : MonoBehaviour {
	
	public GameObject[] ripples;
	float startTime;
	public float interval = 0.7f;
	
	void OnEnable () {
		for(int i=0; i<ripples.Length; i++)
		{
			ripples[i].active = false;
		}
		StartCoroutine(AnimateRipple());
	}
	
	void OnDisable () {
	}
	
	IEnumerator AnimateRipple()
	{
		ripples[0].active = true;
		UITweener[] tweeners = ripples[0].GetComponents<UITweener>();
		for(int i=0; i<tweeners.Length; i++)
		{
			tweeners[i].ResetToBeginning();
		}
		
		startTime = Time.realtimeSinceStartup;
		
		while(Time.realtimeSinceStartup - startTime < interval)
		{
			yield return null;
		}		
		
		ripples[1].active = true;
		 tweeners = ripples[1].GetComponents<UITweener>();
		for(int i=0; i<tweeners.Length; i++)
		{
			tweeners[i].ResetToBeginning();
		}
	}
}
