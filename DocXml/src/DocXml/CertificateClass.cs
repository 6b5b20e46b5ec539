/*
 * Declares an empty internal subclass that adds nothing to its base.
 */
namespace DocXml {
    internal class CertificateClass : Certificate {
    }
}
