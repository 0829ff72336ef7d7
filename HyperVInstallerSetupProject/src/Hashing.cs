/*
 * Hashes passwords with BCrypt and checks a plain password against a stored hash; each hash string
 * carries its own salt and cost.
 */
using BCrypt.Net;

namespace HyperV_Installer_Setup_Project
{
    public static class Hashing
    {
        private static string GetRandomSalt()
        {
            // Cost 12 means 2^12 key-expansion rounds, and a new salt is made on every call, so
            // the same password hashes differently each time.
            return BCrypt.Net.BCrypt.GenerateSalt(12);
        }

        public static string HashPassword(string password)
        {
            return BCrypt.Net.BCrypt.HashPassword(password, GetRandomSalt());
        }

        public static bool ValidatePassword(string password, string correctHash)
        {
            return BCrypt.Net.BCrypt.Verify(password, correctHash);
        } 
    }
}
