/*
 * On Awake it stores itself as the static instance, adds a GameController only if none exists,
 * adds a ScreenScaler and loads the "main" scene. Start keeps this object alive across scene
 * loads.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.SceneManagement;
using AssetBundles;

public class init : MonoBehaviour {
	public static init instance;
	public int startLevel = 0;

	void Awake () {
		init.instance = this;
		if (GameController.instance == null) {
			gameObject.AddComponent<GameController> ();
		}
        gameObject.AddComponent<ScreenScaler>();
		SceneManager.LoadScene ("main");
	}

	void Start(){
		DontDestroyOnLoad(gameObject);
	}
}
