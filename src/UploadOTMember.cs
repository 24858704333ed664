/*
 * Flat data object filled with member fields by Member.GetUploadOTMember.
 */
using System;
public class UploadOTMember
{
    public string firstname;
    public string lastname;
    public string name_display;
    public string gender;
    public string m_id;
    public int? el_id;
    public DateTime? birthdate;
    public int? default_level;
    public int? language_on;

}
