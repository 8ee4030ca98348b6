/*
 * User roles held as long values; GetUserType maps 1 to "Admin" and 2 to "User".
 */
namespace ObdaLor.Api.Definition
{
    public enum UserTypes : long
    {
        Admin = 1,
        User = 2,
    }
}
