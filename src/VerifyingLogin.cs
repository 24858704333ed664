/*
 * Verification request state: id, resend and retry counts, timestamps, to and by strings, member
 * id and token.
 */
using Newtonsoft.Json;
using System;

public class VerifyingLogin
{
	public string v_id;
	public int resent_count;
	public int retried_count;
	public DateTime? oncreate_datetime;
	public DateTime? lastupdate_datetime;
	public DateTime? lastcode_datetime;
	public string to;
	public string by;
	public DateTime? next_resend_datetime;
	public string m_id;
	public string token;
}
