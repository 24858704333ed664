/*
 * Measures the seconds since StartTimer in scaled or unscaled game time, and can show them on a
 * Text component on the same object. A coroutine refreshes the value every period seconds, or
 * every frame when period is zero, until StopTimer sets stopped. Pause halts the coroutine but
 * keeps startTime, so after Continue the elapsed time includes the paused span.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameTimer : MonoBehaviour {
    private float startTime;
		private float _currentTime;
		public float currentTime{
			get{
				return _currentTime;
			}
		}

		public float period;
    public bool display;
    public int display_dp = 1;

    [SerializeField]
    bool isUnscaled;

    private bool started;
    private bool stopped;

    void Awake()
    {
        
    }

    void Start()
    {
       
    }

    void Update()
    {
       
    }

    public void StartTimer(){
        // Ends any running loop first, so two coroutines never update the value at once.
        StopTimer(); // first stop timer and start a new one

        stopped = false;
        started = true;
        // Time.time follows Time.timeScale; Time.unscaledTime does not.
        startTime = isUnscaled ? Time.unscaledTime : Time.time;
        _currentTime = 0;

        StartCoroutine("timer");
    }

    IEnumerator timer() {
        while (!stopped) {
            _currentTime = isUnscaled ? Time.unscaledTime - startTime : Time.time - startTime;
            if (display) {
                if (gameObject.GetComponent<Text> () != null) {
                    // The "N" format gives display_dp decimals with group separators, so 3.14159
                    // with display_dp 1 shows 3.1.
                    gameObject.GetComponent<Text> ().text = _currentTime.ToString ("N" + display_dp);
                }
            }
            if (period != 0) {
                if (!isUnscaled) {
                    yield return new WaitForSeconds (period);
                } else {
                    yield return new WaitForSecondsRealtime (period);
                }
            } else {
                yield return null;
            }
        }
    }

    public void StopTimer(){
        StopCoroutine("timer");
        stopped = true;
    }

    public void Pause(){
        StopCoroutine("timer");
    }

    public void Continue() {
        // Does nothing before the first StartTimer; after StopTimer the restarted loop ends at
        // once because stopped stays true.
        if (started) {
            StartCoroutine ("timer");
        }
    }
}
