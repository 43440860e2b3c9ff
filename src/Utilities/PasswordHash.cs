using System;
using System.Security.Cryptography;
using System.Text;

namespace QUARALIX.GALVEFEN_App.Utilities
{
    public static class PasswordHash
    {
        /// <summary>
        /// One-way SHA-256 hash of the password as Base64; null or empty gives null.
        /// </summary>
        public static string HashPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
                return null;
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
        }
    }
}
