/*
 * Verification login reply that extends the base reply. GetVerifyingLogin copies its shared fields
 * into a new VerifyingLogin.
 */
using Newtonsoft.Json;
using System;


public class ServerVerifyingLogin:ServerBaseData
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
	public string verif_code;
	public string m_id;
	public string token;
	public string error_verifsend;
	public string resend;

	public VerifyingLogin GetVerifyingLogin()
	{
		// verif_code, error_verifsend and resend are not copied, because VerifyingLogin has no
		// fields for them. Nullable DateTime values are value types, so each one is copied as it
		// stands.
		return new VerifyingLogin{v_id = v_id,  resent_count = resent_count, retried_count =  retried_count, 
			oncreate_datetime = oncreate_datetime, lastupdate_datetime =  lastupdate_datetime, lastcode_datetime =  lastcode_datetime,
			to = to, by = by,  next_resend_datetime =  next_resend_datetime, 
			m_id = m_id, token = token};
	}
}
