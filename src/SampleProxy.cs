/*
 * Passes the shared Proxy.NAME, so ProxyName is whatever that static field holds at construction.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class SampleProxy : Proxy, IProxy
{
	public SampleProxy() : base(Proxy.NAME)
	{
	}
}
