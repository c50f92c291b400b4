/*
 * Declares login checks that take a System.Net NetworkCredential and return bool, plus LoginModel
 * lookups by username or entornoId.
 */
using System.Net;

namespace SyteZo.Models
{
    public interface ILoginRepository
    {
        bool AuthenticateUser(NetworkCredential credential);
        bool AuthenticateEntorno(NetworkCredential credential);
        LoginModel GetByUsername(string username);
        LoginModel GetByUsernameEntorno(string entornoId);
    }
}
