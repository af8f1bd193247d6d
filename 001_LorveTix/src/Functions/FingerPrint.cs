/*
 * Builds a machine identifier: the machine name, the PROCESSOR_IDENTIFIER variable and two board
 * values from the registry are joined with '|' and hashed with SHA-256.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace LorveTix.Functions
{
    public static class FingerPrint
    {
        // A hash of the machine name, the processor and the board, stable for this machine.
        public static string Value()
        {
            string board = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS";
            string source = Environment.MachineName
                + "|" + Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER")
                + "|" + Registry.GetValue(board, "BaseBoardManufacturer", "")
                + "|" + Registry.GetValue(board, "BaseBoardProduct", "");
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
                // The 32 hash bytes become 64 uppercase hex characters; a missing registry value
                // or key adds an empty part, so a hash still forms.
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }
    }
}
