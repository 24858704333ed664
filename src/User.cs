/*
 * Plain data record for a user account, holding login fields, Chinese and English names, nullable
 * ids, remarks and creation and update timestamps. A new user starts active and not individual;
 * every other property keeps its default.
 */
using System;

public class User
{
    public User()
    {
        active = true;
        individual = false;
    }
    public Nullable<int> u_id { get; set; }
    public string username { get; set; }
    public string password { get; set; }
    public string salt { get; set; }
    public string name_chinese { get; set; }
    public string name_english { get; set; }
    public Nullable<int> i_id { get; set; }
    public Nullable<int> o_id { get; set; }
    public string remarks { get; set; }
    public Nullable<DateTime> oncreate_datetime { get; set; }
    public Nullable<DateTime> lastupdate_datetime { get; set; }
    public bool active { get; set; }
    public bool individual { get; set; }
}
