/*
 * A one-shot trigger: the first time an object whose root is named "Player" enters, it waits until
 * the end of the frame and calls TriggerGuide.
 */
using UnityEngine;
using System.Collections;

public class GuideTriggerer : MonoBehaviour {
	GuideManager guideMngr;
	
	bool triggered;
	
	void Start () {
	
		guideMngr = FindObjectOfType(typeof(GuideManager)) as GuideManager;
	}
	
	void OnTriggerEnter(Collider other)
	{
		//只触发一次
		if(!triggered && other.transform.root.name == "Player" && guideMngr)
		{	
			triggered = true;
			StartCoroutine(DelayTrigger());
		}
	}
	
	IEnumerator DelayTrigger()
	{
		yield return new WaitForEndOfFrame();
		guideMngr.TriggerGuide();						
	}	
}
