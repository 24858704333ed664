using PelraVio;
using Xunit;

// The sign-in rules that the login, register and link pages check before anything is sent.
public class ValidationTests
{
    [Theory]
    [InlineData("91234567", true)]
    [InlineData("9123456", false)]
    [InlineData("31234567", false)]
    public void PhoneRule(string phone, bool ok) { Assert.Equal(ok, Validation.isPhone(phone)); }

    [Theory]
    [InlineData("abc123", true)]
    [InlineData("1abcde", false)]
    [InlineData("abc12", false)]
    public void UsernameRule(string name, bool ok) { Assert.Equal(ok, Validation.isUsername(name)); }

    [Theory]
    [InlineData("member@mail.example", true)]
    [InlineData("no-at-sign.example", false)]
    public void EmailRule(string email, bool ok) { Assert.Equal(ok, Validation.isEmail(email)); }
}
