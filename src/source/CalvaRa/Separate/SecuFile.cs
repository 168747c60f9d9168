using System.Security.Cryptography;
using System.Management;
using CalvaRa.MainProgram;

namespace CalvaRa.Security
{
    partial class Secu
    {
    }
}
