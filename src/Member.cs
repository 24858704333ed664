/*
 * Member account record that extends UserBase with profile, contact, consent, activation and
 * subscription fields. The constructor sets five flags, so a new member starts not agreed, not
 * active, not individual, without a year-only birthdate, and marked native Cantonese. Clone copies
 * a chosen subset of fields into a new Member, and GetUploadOTMember copies a different subset
 * into an UploadOTMember.
 */
using System;

public class Member : UserBase
{
    public Member()
    {
        birthdate_isyearonly = false;
        // Nullable but starts true; the other nullable members start null.
        is_native_cantonese = true;
        agreed = false;
        active = false;
        individual = false;
    }

    public string member_code { get; set; }
    public string name_chinese { get; set; }
    public string name_english { get; set; }

    public string gender { get; set; }
    public int? el_id { get; set; }
    public DateTime? birthdate { get; set; }
    public bool birthdate_isyearonly { get; set; }
    public string age { get; set; }
    public string phone { get; set; }
    public string phone_mobile { get; set; }
    public string phone_home { get; set; }
    public string email { get; set; }
    public string district { get; set; }
    public string address { get; set; }
    public bool agreed { get; set; }
    /// <summary>
    /// A field rather than a property, and the constructor does not set it, so it starts false.
    /// </summary>
    public bool agreed_previous;
    public string remarks { get; set; }
    public bool? is_native_cantonese { get; set; }
    public DateTime? oncreate_datetime { get; set; }
    public DateTime? lastupdate_datetime { get; set; }
    public DateTime? lastdeactivate_datetime { get; set; }
    public bool active { get; set; }
    public bool? is_demo;
    public bool individual { get; set; }
    public string password { get; set; }
    public string fbid { get; set; }
    public DateTime? lastlogin_datetime { get; set; }
    public DateTime? premium_expiry { get; set; }
    public string u_type;
    public int? default_level;
    public int? language_on;
    public string username { get; set; }
    public int? unit_id;
    public string ref_code;

    /// <summary>
    /// Copies values and references field by field, so reference-type members are shared, not
    /// duplicated. The object initializer runs after the constructor and overwrites its defaults
    /// with this member's values. is_demo, u_type, default_level, language_on, unit_id and ref_code
    /// are not copied and keep their defaults. m_id, name_display, firstname and lastname come from
    /// UserBase.
    /// </summary>
    public Member Clone()
    {
        return new Member()
        {
            m_id = m_id,
            member_code = member_code,
            name_chinese = name_chinese,
            name_english = name_english,
            gender = gender,
            el_id = el_id,
            birthdate = birthdate,
            birthdate_isyearonly = birthdate_isyearonly,
            age = age,
            phone = phone,
            phone_mobile = phone_mobile,
            phone_home = phone_home,
            email = email,
            district = district,
            address = address,
            agreed = agreed,
            agreed_previous = agreed_previous,
            remarks = remarks,
            is_native_cantonese = is_native_cantonese,
            oncreate_datetime = oncreate_datetime,
            lastupdate_datetime = lastupdate_datetime,
            lastdeactivate_datetime = lastdeactivate_datetime,
            active = active,
            individual = individual,
            password = password,
            name_display = name_display,
            fbid = fbid,
            lastlogin_datetime = lastlogin_datetime,
            firstname = firstname,
            lastname = lastname,
            premium_expiry = premium_expiry,
            username = username,
        };
    }

    /// <summary>
    /// Carries only names, gender, m_id, el_id, birthdate, default_level and language_on. Contact,
    /// consent and account fields are left out.
    /// </summary>
    public UploadOTMember GetUploadOTMember()
    {
        UploadOTMember uploadOTMember = new UploadOTMember();
        uploadOTMember.firstname = firstname;
        uploadOTMember.lastname = lastname;
        uploadOTMember.name_display = name_display;
        uploadOTMember.gender = gender;
        uploadOTMember.m_id = m_id;
        uploadOTMember.el_id = el_id;
        uploadOTMember.birthdate = birthdate;

        uploadOTMember.default_level = default_level;
        uploadOTMember.language_on = language_on;
      

        return uploadOTMember;
    }
}
