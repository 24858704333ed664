/*
 * Holds editable profile fields; Clone copies all five into a new instance, and Equals compares
 * two instances field by field.
 */
using System;//必備

public class EditProfileVO
{
    public string lastname;
    public string firstname;
    public DateTime? birthdate;
    public string gender;
    public int? el_id;

    public EditProfileVO Clone()
    {
        return new EditProfileVO()
        {
            lastname = lastname,
            firstname = firstname,
            birthdate = birthdate,
            gender = gender,
            el_id = el_id
        };
    }

    /// <summary>
    /// An overload, not an override of Object.Equals, and the argument must be non-null. Static
    /// String.Equals makes two null names match, but not null and "". Birthdates match when both
    /// are null or both are equal, and el_id goes through Object.Equals, so two nulls match.
    /// </summary>
    public bool Equals(EditProfileVO editProfileVO)
    {
        if(!String.Equals(lastname,editProfileVO.lastname))
        {
            return false;
        }
        if(!String.Equals(firstname,editProfileVO.firstname))
        {
            return false;
        }
        if(birthdate.HasValue && editProfileVO.birthdate.HasValue)
        {
            if(DateTime.Compare(birthdate.Value,editProfileVO.birthdate.Value) != 0)
            {
                return false;
            }
        }
        else if(!birthdate.HasValue && !editProfileVO.birthdate.HasValue)
        {
        }
        else
        {
            return false;
        }
        if(!String.Equals(gender,editProfileVO.gender))
        {
            return false;
        }
        if(!Object.Equals(el_id,editProfileVO.el_id))
        {
            return false;
        }

        return true;
    }
}
