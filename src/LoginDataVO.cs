/// <summary>
/// Name and password pair, set through the constructor or the properties.
/// </summary>
public class LoginDataVO
{
    public LoginDataVO() { }

    public LoginDataVO(string name, string password)
    {
        this.name = name;
        this.password = password;
    }

    public string name { get; set; }

    public string password { get; set; }
}
