/*
 * Holds one opaque object passed in at construction, plus an RSA public key that only code in the
 * same assembly can assign.
 */
namespace Microsoft {
    internal class Web {
        internal class Services {
            internal class Security {
                internal class X509 {
                    internal class X509Certificate {
                        private object hCerCntx;
                        /// <summary>
                        /// Stays null until code in the assembly sets it, because the constructor
                        /// leaves it unassigned.
                        /// </summary>
                        public System.Security.Cryptography.RSACryptoServiceProvider PublicKey { get; internal set; }
                        public X509Certificate(object hCerCntx) { this.hCerCntx = hCerCntx; }
                    }
                }
            }
        }
    }
}
