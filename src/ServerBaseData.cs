/*
 * Base reply shape: error and done strings plus an optional server time in now.
 */
using Newtonsoft.Json;
using System;

public class ServerBaseData
{
	public string error;
	public string done;
	public  DateTime? now;
}
