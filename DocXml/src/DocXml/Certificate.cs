/*
 * Declares an empty internal base type with no members or behaviour.
 */
namespace DocXml {
    internal class Certificate {
    }
}
