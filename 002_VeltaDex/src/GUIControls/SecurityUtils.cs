/*
 * Reads the current Windows identity's account name, domain and groups, and tests group membership
 * by matching upper-cased names, re-querying the groups on each check; a separate helper returns a
 * Base64 SHA-1 digest of a string's UTF-8 bytes.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.Security.Principal;
using System.Security.Cryptography;

namespace VeltaDex.GUIControls
{
	public class SecurityUtils
	{
    
    public static string GetUserName()
    {        
        return WindowsIdentity.GetCurrent().Name;
    }

    public static string GetUserDomain()
    {
        string n = WindowsIdentity.GetCurrent().Name;
        return n.Substring(0, n.LastIndexOf('\\'));
    }

    public static StringCollection GetUserGroups()
    {
        WindowsIdentity wa = WindowsIdentity.GetCurrent();
        StringCollection names = new StringCollection();
        foreach (IdentityReference r in wa.Groups)
        {
            // Each group SID becomes its upper-cased account name, so membership checks ignore
            // case.
            string n = r.Translate(typeof(NTAccount)).Value.ToUpper();
            names.Add(n);
        }
        return names;
    }

    public static bool IsUserInGroup(string group)
    {
        StringCollection names = GetUserGroups();
        foreach (string name in names)
        {
            // So "Domain\Admins" matches "DOMAIN\ADMINS".
            if (name == group.ToUpper())
                return true;
        } 
        return false;
    }

    public static bool IsUserInAnyGroup(StringCollection groups)
    {
        StringCollection names = GetUserGroups();
        foreach (string name in names)
        {
          foreach (string group in groups)
          { 
            if (name == group.ToUpper())
                return true;
          }
        }
        // Also reached when groups is empty.
        return false;
    }

    public static string GetSHA1Base64HashString(string plainText)
    {
        SHA1Managed hash = new SHA1Managed();
        byte[] passwordByteArray = Encoding.UTF8.GetBytes(plainText);
        byte[] hashedBytes = hash.ComputeHash(passwordByteArray);
        StringBuilder sb = new StringBuilder();
 
        // The 20-byte SHA-1 digest encodes as 28 Base64 characters.
        return Convert.ToBase64String(hashedBytes);
    }

    }    
}
