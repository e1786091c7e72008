// Stand-in for NGUI, the UI kit: a small working replacement of the members the guide code calls.
using System;
using UnityEngine;

public class UIWidget : MonoBehaviour {
	public int width = 100, height = 100;
	public void SetDimensions(int w, int h) { width = w; height = h; }
	public void SetDirty() {}
	public virtual void MakePixelPerfect() {}
}

public class UISprite : UIWidget {
	public int spriteWidth, spriteHeight;	// the sprite's own size
	public override void MakePixelPerfect() { SetDimensions(spriteWidth, spriteHeight); }
}

public class UILabel : UIWidget {
	public string text = "";
	public int fontSize = 20;

	// Sized to the text: its lines times the font size high, its longest line wide
	public override void MakePixelPerfect() {
		string[] lines = text.Split('\n');
		int longest = 0;
		foreach(string line in lines) longest = Math.Max(longest, line.Length);
		SetDimensions(longest * fontSize / 2, lines.Length * fontSize);
	}
}

public class UIPanel : MonoBehaviour {
	public int depth;
}

public class UIRoot : MonoBehaviour {}
public class UIDragScrollView : MonoBehaviour {}

public class UITweener : MonoBehaviour {
	public float tweenFactor = 1;
	public void ResetToBeginning() { tweenFactor = 0; }
}

public static class NGUITools {
	public static GameObject AddChild(GameObject parent) {
		GameObject go = new GameObject();
		go.layer = parent.layer;
		go.transform.parent = parent.transform;
		return go;
	}

	public static void SetLayer(GameObject go, int layer) {
		go.layer = layer;
		for(int i = 0; i < go.transform.childCount; i++) SetLayer(go.transform.GetChild(i).gameObject, layer);
	}

	public static void SetActive(GameObject go, bool state) { go.SetActiveRecursively(state); }
}
