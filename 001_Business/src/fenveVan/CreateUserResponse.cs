/*
 * Plain data holder for two key strings and a customer identifier.
 */
using System;

namespace fenveVan
{
    class CreateUserResponse
    {
        public String PrivateKey { get; set; }
        public String PublicKey { get; set; }
        public String CustomerGuid { get; set; }
    }
}
