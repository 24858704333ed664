/*
 * Pop-up content: a title, a message and buttons, each pairing a name with click and destroy
 * callbacks.
 */
using UnityEngine;

public class PopUpVO
{
	public string title;
	public string message;
	public ActionStringPair[] buttonCallbacks;
}

public class ActionStringPair
{
	public string name;
	public System.Action<BaseClickContent> clickCallback;
	public System.Action destroyCallback;
}
