using UnityEngine;

public class MainSceneContainer : MonoBehaviour {
	public static MainSceneContainer Instance;
	
	void Awake()
	{
		Instance = this;
	}
	
	/// <summary>
	/// The CharContainer on the character object of that name; the player is "Player".
	/// </summary>
	public CharContainer GetCharContainer(string name)
	{
		GameObject go = GameObject.Find(name);
		return go ? go.GetComponent<CharContainer>() : null;
	}
}
