using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 全てのビューのベースとなるクラス(MonoBehaviourクラスとゆるい結合)
/// ビューは必ずこのクラスを継承する
/// </summary>
public class BaseView : MonoBehaviour
{
	protected virtual void Awake()
	{

	}

	protected virtual void Start()
	{

	}

	protected virtual void Update()
	{

	}

	/// <summary>
	/// 一定時間待つ
	/// </summary>
	/// <param name="waitForSeconds"></param>
	/// <param name="callBack"></param>
	/// <returns></returns>
	protected Coroutine Wait(WaitForSeconds waitForSeconds,System.Action callBack)
    {
		// The returned Coroutine can be passed to StopCoroutine to cancel before the callback
		// runs.
		return StartCoroutine(_Wait(waitForSeconds, callBack));
    }

	/// <summary>
	/// 一定時間待つ
	/// </summary>
	/// <param name="waitForSeconds"></param>
	/// <param name="callBack"></param>
	/// <returns></returns>
	protected IEnumerator _Wait(WaitForSeconds waitForSeconds, System.Action callBack)
    {
		yield return waitForSeconds;

		// A null callback is allowed; the wait then just ends.
		callBack?.Invoke();
	}

	protected virtual void OnDestroy()
    {

    }
}
