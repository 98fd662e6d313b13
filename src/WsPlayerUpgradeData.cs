using System;

/// <summary>
/// Legacy account to carry into the register form. password is filled by the client.
/// </summary>
[Serializable]
public class WsPlayerUpgradeData
{
    public int id;
    public string username;
    public string password;
    public int body;
    public int hair_style;
    public int hair_color;
    public int hair_shade;
}
