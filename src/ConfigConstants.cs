/// <summary>
/// String constants for the credential keys: user name, password and domain.
/// </summary>
public struct ConfigConstants
{
    public const string USERNAME = "Username";
    public const string PASSWORD = "Password";
    public const string DOMAIN = "Domain";
}
