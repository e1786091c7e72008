using UnityEngine;
using System;

/// <summary>
/// Put on each collider of a guide's highlighted control; the NGUI touch message of its type
/// calls the callback.
/// </summary>
public class GuideButton : MonoBehaviour {
	public enum CallbackType { OnClick, OnPress }
	
	Action callback;
	CallbackType callbackType;
	
	public void SetCallback(Action callback, CallbackType type)
	{
		this.callback = callback;
		callbackType = type;
	}
	
	void OnClick()
	{
		if(callbackType == CallbackType.OnClick && callback != null)
			callback();
	}
	
	void OnPress(bool pressed)
	{
		if(pressed && callbackType == CallbackType.OnPress && callback != null)
			callback();
	}
}
